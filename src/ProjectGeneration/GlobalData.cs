namespace ProjectGeneration {

	// Field type codes (AGPField.FldType), the ADO data type numbers. The schema reader
	// (ewsqlx2.ewSQL) reports one of these for each column; AGPVars.GetFieldType groups them.
	//   code  name           column types                                   group
	//     2   smallint       smallint, int2, year                           1 number
	//     3   integer        int, integer, mediumint, int4, serial         1 number
	//     4   single         float, real, float4                            1 number
	//     5   double_        double, double precision, float8              1 number
	//     6   currency       money                                          1 number
	//     7   date           (OLE date)                                     2 date/time
	//     8   bstr           (OLE string)                                   3 string
	//    11   boolean        bit, bool, boolean, tinyint(1)                 4 boolean
	//    14   decimal_       decimal                                        1 number
	//    16   tinyint        tinyint (signed)                               1 number
	//    17   utinyint       tinyint unsigned                               1 number
	//    18   usmallint      smallint unsigned                              1 number
	//    19   uinteger       int/mediumint unsigned                         1 number
	//    20   bigint         bigint, int8, bigserial                        1 number
	//    21   ubigint        bigint unsigned                                1 number
	//    64   filetime       (file time)                                    2 date/time
	//    72   guid           uuid, uniqueidentifier                         6 GUID
	//   128   binary         binary, bit(n>1)                               5 binary
	//   129   char_          char                                           3 string
	//   130   wchar          nchar, character                               3 string
	//   131   numeric        numeric                                        1 number
	//   133   dbdate         date                                           2 date/time
	//   134   dbtime         time, time with time zone                      2 date/time
	//   135   dbtimestamp    datetime, timestamp, timestamptz              2 date/time
	//   139   varnumeric     (variable numeric)                             1 number
	//   200   varchar        varchar, enum, set                             3 string
	//   201   longvarchar    text, mediumtext, longtext, json               3 string
	//   202   varwchar       nvarchar, character varying                    3 string
	//   203   longvarwchar   ntext                                          3 string
	//   204   varbinary      varbinary, tinyblob                            5 binary
	//   205   longvarbinary  blob, mediumblob, longblob, bytea              5 binary
	//     0   empty          anything else                                  0 other
	public static class GlobalData {

		public static class EWFieldType {
			public const int empty = 0;
			public const int smallint = 2;
			public const int integer = 3;
			public const int single = 4;
			public const int double_ = 5;
			public const int currency = 6;
			public const int date = 7;
			public const int bstr = 8;
			public const int boolean = 11;
			public const int decimal_ = 14;
			public const int tinyint = 16;
			public const int utinyint = 17;
			public const int usmallint = 18;
			public const int uinteger = 19;
			public const int bigint = 20;
			public const int ubigint = 21;
			public const int filetime = 64;
			public const int guid = 72;
			public const int binary = 128;
			public const int char_ = 129;
			public const int wchar = 130;
			public const int numeric = 131;
			public const int dbdate = 133;
			public const int dbtime = 134;
			public const int dbtimestamp = 135;
			public const int varnumeric = 139;
			public const int varchar = 200;
			public const int longvarchar = 201;
			public const int varwchar = 202;
			public const int longvarwchar = 203;
			public const int varbinary = 204;
			public const int longvarbinary = 205;
		}
	}
}
