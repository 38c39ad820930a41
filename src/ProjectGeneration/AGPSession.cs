using System;

namespace ProjectGeneration {
	/// <summary>
	/// A session of a control: SessType "key" takes the part named SessValue from the control's (or
	/// SessIFile's) template file, "include" includes another template part. Extensions merge
	/// sessions with SessAction add/change/delete at SessLocation (before/after by SessLocType).
	/// </summary>
	public class AGPSession {
		public string SessType { get; set; } = string.Empty;
		public string SessValue { get; set; } = string.Empty;
		public string SessCond { get; set; } = string.Empty;
		public string SessIFile { get; set; } = string.Empty;
		public string SessAction { get; set; } = string.Empty;
		public string SessExt { get; set; } = string.Empty;
		public string SessLocation { get; set; } = string.Empty;
		public string SessLocType { get; set; } = string.Empty;
	}
}
