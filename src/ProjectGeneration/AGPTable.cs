// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPTable {
		public List<AGPField> _Fields { get; set; } = new List<AGPField>();
		public List<AGPChart> _Charts { get; set; } = new List<AGPChart>();
		public AGControlItems ControlList { get; set; }
		public AGControlItems _ControlList { get; set; }
		public List<AGPDashboardItem> _DashboardItems { get; set; } = new List<AGPDashboardItem>();
		public int ChartCount { get; set; }
		public int FieldCount { get; set; }
		public bool IncludeFiles { get; set; }
		public string LinkDBID { get; set; }
		public string LinkTableName { get; set; }
		public bool TblAddOpt { get; set; }
		public int TblAnonymous { get; set; }
		public string TblCaption { get; set; }
		public bool TblCopy { get; set; }
		public string TblCustomError { get; set; }
		public string TblCustomSQL { get; set; }
		public bool TblDelete { get; set; }
		public bool TblEdit { get; set; }
		public string TblFilter { get; set; }
		public bool TblGen { get; set; }
		public string TblGenList { get; set; }
		public string _TblGenList2 { get; set; }
		public bool TblGridEdit { get; set; }
		public bool TblInlineCopy { get; set; }
		public bool TblInlineDelete { get; set; }
		public bool TblInlineEdit { get; set; }
		public bool TblIsDetail { get; set; }
		public bool TblIsMaster { get; set; }
		public string TblKey { get; set; }
		public bool TblList { get; set; }
		public bool TblLoaded { get; set; }
		public bool TblMultiUpdate { get; set; }
		public string TblName { get; set; }
		public string TblPageCaptions { get; set; }
		public string TblReportType { get; set; }
		public string TblRptSrc { get; set; }
		public string TblSQL { get; set; }
		public string TblSchema { get; set; }
		public string TblSecurity { get; set; }
		public int TblSeq { get; set; }
		public bool TblSync { get; set; }
		public string TblSyncMessage { get; set; }
		public string TblSysGenOption { get; set; }
		public string TblSysGenUnits { get; set; }
		public string TblType { get; set; }
		public bool TblUpdatable { get; set; }
		public string TblUserGenOption { get; set; }
		public string TblUserIDFld { get; set; }
		public bool TblUserLevelPriv { get; set; }
		public string TblVar { get; set; }
		public bool TblView { get; set; }
		public bool AddChart(string p0) { throw new NotImplementedException(); }
		public bool AddField(string p0) { throw new NotImplementedException(); }
		public void ChangeField(string oldName, string newName) { throw new NotImplementedException(); }
		public bool ChartExist(string p0) { throw new NotImplementedException(); }
		public AGPChart ChartItem(string p0) { throw new NotImplementedException(); }
		public AGPChart ChartSeq(int p0) { throw new NotImplementedException(); }
		public bool DeleteField(string p0) { throw new NotImplementedException(); }
		public bool FieldExist(string p0) { throw new NotImplementedException(); }
		public AGPField FieldItem(string p0) { throw new NotImplementedException(); }
		public void LoadTableDefault() { throw new NotImplementedException(); }
		public void ParseCustomSql() { throw new NotImplementedException(); }
		public void SetChartItem(string p0) { throw new NotImplementedException(); }
		public void SetFieldItem(string p0) { throw new NotImplementedException(); }
		public void SetFieldSeq(int p0) { throw new NotImplementedException(); }
		public void SetTblKey() { throw new NotImplementedException(); }

	}
}
