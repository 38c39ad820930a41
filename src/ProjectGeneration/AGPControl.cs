// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPControl {
		public string CtrlAction { get; set; }
		public string CtrlCond { get; set; }
		public string CtrlExt { get; set; }
		public bool CtrlHasHeaderFooter { get; set; }
		public string CtrlID { get; set; }
		public string CtrlIFiles { get; set; }
		public string CtrlIFolder { get; set; }
		public string CtrlOExt { get; set; }
		public string CtrlOFile { get; set; }
		public string CtrlOFolder { get; set; }
		public string CtrlOFolderID { get; set; }
		public bool CtrlOverwrite { get; set; }
		public string CtrlParm { get; set; }
		public string CtrlRemark { get; set; }
		public bool CtrlSkipHeaderFooter { get; set; }
		public string CtrlTagExt { get; set; }
		public string CtrlType { get; set; }
		public List<AGPSession> SessionList { get; set; } = new List<AGPSession>();
		public int SessionCount { get; set; }
		public void AddSession(AGPSession session, string location, string locType) { throw new NotImplementedException(); }
		public void ChangeSession(string p0, AGPSession p1) { throw new NotImplementedException(); }
		public void DeleteSession(string p0) { throw new NotImplementedException(); }

	}
}
