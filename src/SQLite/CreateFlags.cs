using System;

namespace SQLite
{
[Flags]
public enum CreateFlags {
	None = 0,
	ImplicitPK = 1,	// create a primary key for field with ColumnAttribute or Id
	ImplicitIndex = 2, // create an index for fields with ColumnAttribute or Id
	/// <summary>
	/// Bitwise OR of ImplicitPK and ImplicitIndex; keep it equal to their combined bits.
	/// </summary>
	AllImplicit = 3, // do both above
	
	AutoIncPK = 4 // force PK field to be auto inc
}
}
