// SCAFFOLD: generated placeholder, to be replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ProjectGeneration {
	public class AGPField {
		public string FileNameFld { get; set; }
		public string FileSizeFld { get; set; }
		public string FileTypeFld { get; set; }
		public bool FldAdd { get; set; }
		public bool FldAddOpt { get; set; }
		public bool FldAlias { get; set; }
		public long FldAttribute { get; set; }
		public bool FldAutoFill { get; set; }
		public string FldAutoFillSourceFields { get; set; }
		public string FldAutoFillTargetFields { get; set; }
		public bool FldAutoIncrement { get; set; }
		public bool FldBasicSearch { get; set; }
		public string FldCaption { get; set; }
		public string FldDateSearch { get; set; }
		public string FldDbDefault { get; set; }
		public string FldDefault { get; set; }
		public bool FldEdit { get; set; }
		public string FldEditTemplate { get; set; }
		public bool FldExtendedBasicSearch { get; set; }
		public bool FldGenerate { get; set; }
		public string FldHrefFld { get; set; }
		public string FldHtmlTag { get; set; }
		public bool FldIsCustom { get; set; }
		public bool FldIsPrimaryKey { get; set; }
		public bool FldMultiUpdate { get; set; }
		public string FldName { get; set; }
		public string FldOrder { get; set; }
		public string FldParm { get; set; }
		public string FldQuoteE { get; set; }
		public string FldQuoteS { get; set; }
		public bool FldRegister { get; set; }
		public bool FldReq { get; set; }
		public string FldSQL { get; set; }
		public bool FldSearch { get; set; }
		public bool FldSelectAllowAdd { get; set; }
		public string FldSelectFilterFld { get; set; }
		public bool FldSelectMultiple { get; set; }
		public string FldSelectType { get; set; }
		public int FldSeq { get; set; }
		public int FldSize { get; set; }
		public string FldSourceField { get; set; }
		public string FldSourceName { get; set; }
		public string FldSourceTable { get; set; }
		public string FldSrchOpr { get; set; }
		public string FldSrchOpr2 { get; set; }
		public bool FldSupport { get; set; }
		public bool FldSync { get; set; }
		public string FldSyncMessage { get; set; }
		public string FldTagLnkDisp2 { get; set; }
		public string FldTagLnkDisp3 { get; set; }
		public string FldTagLnkDisp4 { get; set; }
		public string FldTagLnkDisplay { get; set; }
		public string FldTagLnkFld { get; set; }
		public string FldTagLnkOrderBy { get; set; }
		public string FldTagLnkTbl { get; set; }
		public string FldTagValues { get; set; }
		public string FldTooltipFld { get; set; }
		public int FldType { get; set; }
		public string FldTypeName { get; set; }
		public bool FldUniqueIdx { get; set; }
		public string FldVar { get; set; }
		public bool FldView { get; set; }
		public string FldViewTemplate { get; set; }
		public bool FldVirtualLookup { get; set; }
		public bool FldZeroLen { get; set; }
		public string ImageHeightFld { get; set; }
		public string ImageWidthFld { get; set; }
		public int NativeDataType { get; set; }
		public object GetV(string p0) { throw new NotImplementedException(); }
		public bool SetV(string p0, object p1) { throw new NotImplementedException(); }
		public void LoadFldDataTypeDefault() { throw new NotImplementedException(); }
		public void LoadFldDefault() { throw new NotImplementedException(); }

	}
}
