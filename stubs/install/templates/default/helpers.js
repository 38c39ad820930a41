// Template helpers, loaded by the project script as global.helpers (function control)
module.exports = {
	// Field names of a table, comma separated
	fieldNames: tbl => tbl._Fields.map(f => f.FldName).join(", "),
	// Primary key fields of a table
	keyFields: tbl => tbl._Fields.filter(f => f.FldIsPrimaryKey).map(f => f.FldName)
};
