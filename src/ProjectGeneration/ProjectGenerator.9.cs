// SCAFFOLD
using System;
using System.Collections.Generic;

namespace ProjectGeneration {
	public partial class ProjectGenerator {
		string AddFolder(string templateName, string itemName, bool isExtension) { throw new NotImplementedException(); }
		string AddSysGenUnits(string units, string unit) { throw new NotImplementedException(); }
		bool CheckSyscodeFileCache(string scriptFile, string sysFolder, string module) { throw new NotImplementedException(); }
		void CreateOutputFolders() { throw new NotImplementedException(); }
		void DelFiles(string folder, string ext, List<string> exceptionFiles) { throw new NotImplementedException(); }
		int GenerateScript(bool testrun) { throw new NotImplementedException(); }
		bool GenTableUnit(AGPTable tbl, string ctrlId, string ctrlType, string ctrlCond) { throw new NotImplementedException(); }
		string GetFolder(string folderId, string folder) { throw new NotImplementedException(); }
		string GetFolderByID(string folderId, AGPTable tbl, AGPField fld) { throw new NotImplementedException(); }
		void SaveSyscodeFileCache(string scriptFile, string sysFolder, string module) { throw new NotImplementedException(); }
	}
}
