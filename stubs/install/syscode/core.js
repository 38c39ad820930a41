// Helpers the compiled templates call: StringBuilder collects a page's text
global.StringBuilder = class StringBuilder {
	constructor() { this.parts = []; }
	Append(s) { if (s !== undefined && s !== null) this.parts.push(String(s)); }
	ToString() { return this.parts.join(""); }
};
<!--## // LoadCurrent sets TABLE, CHART and FIELD from the file generateFile is writing ##-->
global.LoadCurrent = function () {
	let cur = global.CURRENT || {};
	global.TABLE = DB._Tables.find(t => t.TblName == cur.tblName) || null;
	global.CHART = TABLE && cur.name ? TABLE._Charts.find(c => c.ChartName == cur.name) || null : null;
	global.FIELD = TABLE && cur.name ? TABLE._Fields.find(f => f.FldName == cur.name) || null : null;
	global.CTRL = CONTROLS.find(c => c.CtrlID == cur.ctrlId) || null;
};
