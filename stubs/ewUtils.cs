// SCAFFOLD stand-ins for ewUtils
using System;
namespace ewUtils {
	public interface Encrypt { }
	public class EncryptClass : Encrypt { }
	public enum OverwriteMode { overwriteAlways }
	public interface _Unzip {
		string ZipName { get; set; }
		bool RetainAttributes { get; set; }
		bool RecreateDirs { get; set; }
		OverwriteMode OverwriteMode { get; set; }
		string DestDir { get; set; }
		void Unzip();
	}
	public interface Unzip : _Unzip { }
	public class UnzipClass : Unzip {
		public string ZipName { get; set; }
		public bool RetainAttributes { get; set; }
		public bool RecreateDirs { get; set; }
		public OverwriteMode OverwriteMode { get; set; }
		public string DestDir { get; set; }
		public void Unzip() { throw new NotImplementedException(); }
	}
	public class Progress {
		public string Prompt(string caption, string message, string defaultValue) { throw new NotImplementedException(); }
	}
	public class MappingForm {
		public string Caption { get; set; }
		public string Title { get; set; }
		public string LeftColumnCaption { get; set; }
		public string RightColumnCaption { get; set; }
		public void AddItem(string p0) { throw new NotImplementedException(); }
		public void AddOption(string p0) { throw new NotImplementedException(); }
		public bool Execute() { throw new NotImplementedException(); }
		public string GetItem(string p0) { throw new NotImplementedException(); }
	}
	public class AGPStatus {
		public void BringStatusToFront() { throw new NotImplementedException(); }
		public void CloseStatus() { throw new NotImplementedException(); }
		public void DispStatus(string p0) { throw new NotImplementedException(); }
		public void ExecuteSend(string cmd, string workDir) { throw new NotImplementedException(); }
		public string GetGUID() { throw new NotImplementedException(); }
		public bool IsValidUser() { throw new NotImplementedException(); }
		public void Refresh() { throw new NotImplementedException(); }
		public void SendMessage(string p0, bool p1 = false) { throw new NotImplementedException(); }
		public void ShowStatus2(int p0, string p1) { throw new NotImplementedException(); }
		public int ShowStatus3(string caption, string message, string buttons) { throw new NotImplementedException(); }
		public bool StatusIsCancelled() { throw new NotImplementedException(); }
	}
}
