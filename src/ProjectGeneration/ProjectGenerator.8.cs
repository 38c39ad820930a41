// SCAFFOLD
using System;
using System.Collections.Generic;

namespace ProjectGeneration {
	public partial class ProjectGenerator {
		Common common = new Common();
		bool BackupProject(string projFile, string backupFolder, int maxBackupFiles) { throw new NotImplementedException(); }
		bool CheckCond(string cond, AGPTable tbl = null, AGPField fld = null) { throw new NotImplementedException(); }
		void CheckTblVar(bool flag) { throw new NotImplementedException(); }
		void CommitProject(string projFile) { throw new NotImplementedException(); }
		string LoadLocale(string locale) { throw new NotImplementedException(); }
		string LoadTemplateDefault(string template) { throw new NotImplementedException(); }
		void RemoveViewEditTemplates() { throw new NotImplementedException(); }
		void SetupViewEditTemplates() { throw new NotImplementedException(); }
	}
}
