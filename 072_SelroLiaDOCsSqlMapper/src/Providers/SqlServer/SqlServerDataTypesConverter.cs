/*
 * Maps the library's DataTypes to SqlDbType and back, and writes the size suffix of a SQL column
 * type. The private constructor fills the lookup tables that the base DataTypesConverter declares:
 * names in both directions, types in both directions, per-type size caps and per-type suffix
 * writers. Its single instance is exposed through Instance. Both suffix writers read their caps
 * through GetMaxSize, so they depend on the _maxSizes table filled here; changing a cap changes
 * the suffixes they write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
    internal sealed class SqlServerDataTypesConverter : DataTypesConverter<SqlDbType>
    {
        private SqlServerDataTypesConverter()
        {
            // Each SqlDbType value is keyed to the lowercase text returned by EnumToString.
            this._typeNames = AdvancedEnumsExtensions.EnumHelper<SqlDbType>.AllValues.ToDictionary(v => v, v => v.EnumToString().ToLowerInvariant());
            // This reverse lookup uses a case-insensitive comparer, so "NVARCHAR" and "nvarchar"
            // find the same type. ToDictionary throws if two names collide under that comparer.
            this._nameTypes = this._typeNames.ToDictionary(p => p.Value, p => p.Key, StringComparer.InvariantCultureIgnoreCase);

            // Each library type has exactly one SQL type, which is used when writing types.
            this._types = new Dictionary<DataTypes, SqlDbType>
            {
                { DataTypes.Bool,      SqlDbType.Bit      },
                { DataTypes.Byte,      SqlDbType.TinyInt  },
                { DataTypes.Short,     SqlDbType.SmallInt },
                { DataTypes.Int,       SqlDbType.Int      },
                { DataTypes.Long,      SqlDbType.BigInt   },
                { DataTypes.Float,     SqlDbType.Real     },
                { DataTypes.Double,    SqlDbType.Float    },
                { DataTypes.Decimal,   SqlDbType.Decimal  },
                { DataTypes.String,    SqlDbType.NVarChar },
                { DataTypes.DateTime,  SqlDbType.DateTime },
                { DataTypes.Date,      SqlDbType.Date     },
                { DataTypes.Time,      SqlDbType.Time     },
                { DataTypes.Guid,      SqlDbType.UniqueIdentifier },
                { DataTypes.ByteArray, SqlDbType.VarBinary        },
            };

            // This mapping is many-to-one, so a round trip can change the type. For example,
            // VarChar reads as String and String writes back as NVarChar, and Money reads as
            // Decimal. Types missing here, such as Structured, have no library type.
            this._dbTypes = new Dictionary<SqlDbType, DataTypes>
            {
                { SqlDbType.Bit,              DataTypes.Bool      },
                { SqlDbType.TinyInt,          DataTypes.Byte      },
                { SqlDbType.SmallInt,         DataTypes.Short     },
                { SqlDbType.Int,              DataTypes.Int       },
                { SqlDbType.BigInt,           DataTypes.Long      },
                { SqlDbType.Real,             DataTypes.Float     },
                { SqlDbType.SmallMoney,       DataTypes.Float     },
                { SqlDbType.Float,            DataTypes.Double    },
                { SqlDbType.Decimal,          DataTypes.Decimal   },
                { SqlDbType.Money,            DataTypes.Decimal   },
                { SqlDbType.Text,             DataTypes.String    },
                { SqlDbType.VarChar,          DataTypes.String    },
                { SqlDbType.NText,            DataTypes.String    },
                { SqlDbType.NVarChar,         DataTypes.String    },
                { SqlDbType.Char,             DataTypes.String    },
                { SqlDbType.NChar,            DataTypes.String    },
                { SqlDbType.Xml,              DataTypes.String    },
                { SqlDbType.SmallDateTime,    DataTypes.DateTime  },
                { SqlDbType.DateTime,         DataTypes.DateTime  },
                { SqlDbType.DateTime2,        DataTypes.DateTime  },

                { SqlDbType.Date,             DataTypes.Date      },
                { SqlDbType.Time,             DataTypes.Time      },
                { SqlDbType.DateTimeOffset,   DataTypes.DateTime  },
                { SqlDbType.UniqueIdentifier, DataTypes.Guid      },
                { SqlDbType.Binary,           DataTypes.ByteArray },
                { SqlDbType.VarBinary,        DataTypes.ByteArray },
                { SqlDbType.Image,            DataTypes.ByteArray },
            };

            // Caps read by the suffix writers below through GetMaxSize; Decimal's 38 is the
            // fallback size for decimals.
            this._maxSizes = new Dictionary<SqlDbType, int>
            {
                { SqlDbType.Text,             Int32.MaxValue   },
                { SqlDbType.VarChar,          Int32.MaxValue   },
                { SqlDbType.VarBinary,        Int32.MaxValue   },
                { SqlDbType.Structured,       Int32.MaxValue   },
                { SqlDbType.NText,            1073741823 },
                { SqlDbType.NVarChar,         1073741823 },
                { SqlDbType.Char,             8000       },
                { SqlDbType.Binary,           8000       },
                { SqlDbType.NChar,            4000       },
                { SqlDbType.Money,            38         },
                { SqlDbType.Decimal,          38         },
                { SqlDbType.UniqueIdentifier, 32         },
                { SqlDbType.SmallMoney,       8          },
                { SqlDbType.Date,             8          },
                { SqlDbType.DateTime,         8          },
                { SqlDbType.Time,             8          },
                { SqlDbType.Real,             8          },
                { SqlDbType.BigInt,           8          },
                { SqlDbType.Int,              4          },
                { SqlDbType.Float,            4          },
                { SqlDbType.SmallInt,         2          },
                { SqlDbType.Bit,              1          },
                { SqlDbType.TinyInt,          1          },
            };

            // Only these four types get a suffix writer here. VarBinary shares the text writer
            // with NText and NVarChar.
            this._appendTypeOptions = new Dictionary<SqlDbType, Action<StringBuilder, SqlDbType, Int32, Int32>>
            {
                { SqlDbType.Decimal,   this.AppendTypeOptions_Decimal },
                { SqlDbType.VarBinary, this.AppendTypeOptions_Text    },
                { SqlDbType.NText,     this.AppendTypeOptions_Text    },
                { SqlDbType.NVarChar,  this.AppendTypeOptions_Text    },
            };
        }

        /// <summary>
        /// Writes "(size,precision)", with precision adjusted so it stays below size.
        /// </summary>
        private void AppendTypeOptions_Decimal(StringBuilder builder, SqlDbType type, Int32 size, Int32 precision)
        {
            var maxSize = this.GetMaxSize(type);
            // A negative or too-large size falls back to the cap, so -1 becomes 38.
            if (size < 0 || size > maxSize)
                size = maxSize;

            // A negative precision defaults to 10 before the bound check below.
            if (precision < 0)
                precision = 10;

            // Keeps precision below size: size 5 with precision 10 becomes (5,4).
            if (precision >= size)
                precision = size - 1;

            // Size 0 writes no suffix. Size -1 with precision -1 writes " (38,10)".
            if (size > 0)
                builder.Append(" (")
                    .Append(size)
                    .Append(',')
                    .Append(precision)
                    .Append(')');
        }

        /// <summary>
        /// Writes an explicit length or MAX. The precision argument is ignored.
        /// </summary>
        private void AppendTypeOptions_Text(StringBuilder builder, SqlDbType type, Int32 size, Int32 precision)
        {
            var maxSize = this.GetMaxSize(type);
            // The explicit length allowed is 8000 for VarBinary and 4000 for NText and NVarChar.
            var lengthLimit = type == SqlDbType.VarBinary ? 8000 : 4000;

            // Any other size, including zero and negatives, becomes MAX. For NVarChar, 4000 gives
            // " (4000)" and 4001 gives " (MAX)".
            if (size > 0 && size < maxSize && size <= lengthLimit)
            {
                builder.Append(" (")
                    .Append(size)
                    .Append(')');
            }
            else
            {
                builder.Append(" (MAX)");
            }
        }

        /// <summary>
        /// Возвращает экземпляр объекта <see cref="DataTypesConverter"/>.
        /// </summary>
        public static SqlServerDataTypesConverter Instance { get; } = new SqlServerDataTypesConverter();
    }
}
