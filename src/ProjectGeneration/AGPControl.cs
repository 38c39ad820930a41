using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProjectGeneration {
	/// <summary>
	/// One control of a template's control.xml (see AGPProject.LoadControls): what to generate from
	/// which template files, with its sessions (named parts of a template file).
	/// </summary>
	public class AGPControl {
		public string CtrlID { get; set; } = string.Empty;
		public string CtrlType { get; set; } = string.Empty;
		public string CtrlAction { get; set; } = string.Empty;
		public string CtrlCond { get; set; } = string.Empty;
		public string CtrlExt { get; set; } = string.Empty;
		public string CtrlIFiles { get; set; } = string.Empty;
		public string CtrlIFolder { get; set; } = string.Empty;
		public string CtrlOFile { get; set; } = string.Empty;
		public string CtrlOExt { get; set; } = string.Empty;
		public string CtrlOFolder { get; set; } = string.Empty;
		public string CtrlOFolderID { get; set; } = string.Empty;
		public string CtrlTagExt { get; set; } = string.Empty;
		public string CtrlParm { get; set; } = string.Empty;
		public string CtrlRemark { get; set; } = string.Empty;
		public bool CtrlOverwrite { get; set; }
		public bool CtrlHasHeaderFooter { get; set; }
		public bool CtrlSkipHeaderFooter { get; set; }
		public List<AGPSession> SessionList { get; set; } = new List<AGPSession>();
		[JsonIgnore] public int SessionCount { get { return SessionList.Count; } }

		/// <summary>
		/// Inserts the session before or after (locType "before"/"after") the session whose value
		/// is location; without such a session it is appended.
		/// </summary>
		public void AddSession(AGPSession session, string location, string locType) {
			int i = SessionList.FindIndex(s => s.SessValue == location);
			if (String.IsNullOrEmpty(location) || i < 0)
				SessionList.Add(session);
			else if (String.Equals(locType, "before", StringComparison.OrdinalIgnoreCase))
				SessionList.Insert(i, session);
			else
				SessionList.Insert(i + 1, session);
		}

		// Replaces the first session with this value
		public void ChangeSession(string value, AGPSession session) {
			int i = SessionList.FindIndex(s => s.SessValue == value);
			if (i >= 0)
				SessionList[i] = session;
		}

		public void DeleteSession(string value) {
			SessionList.RemoveAll(s => s.SessValue == value);
		}
	}
}
