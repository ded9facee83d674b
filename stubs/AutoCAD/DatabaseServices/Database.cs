// Stand-in for AutoCAD's drawing database (Autodesk.AutoCAD.DatabaseServices), plain and in memory:
// objects by handle, XData by registered application, extension dictionaries, Xrecords, symbol
// tables and model space. Transactions hand out the objects themselves; changes take effect at
// once, and Abort does not undo them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        /// <summary>Hexadecimal, as handles are written in AutoCAD.</summary>
        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject dbObject)
        {
            Object = dbObject;
        }

        internal DBObject Object { get; }

        public bool IsNull => Object == null;

        public Handle Handle => Object.Handle;
    }

    public abstract class DBObject : IDisposable
    {
        private readonly List<TypedValue[]> xData = new List<TypedValue[]>();

        internal Database Database { get; set; }

        public Handle Handle { get; internal set; }

        public ObjectId ObjectId => new ObjectId(this);

        public ObjectId ExtensionDictionary { get; private set; }

        public void CreateExtensionDictionary()
        {
            if (ExtensionDictionary.IsNull)
                ExtensionDictionary = Database.Add(new DBDictionary());
        }

        /// <summary>Open for write in a running transaction.</summary>
        internal bool OpenForWrite { get; set; }

        /// <summary>An object that its transaction already opened for write throws.</summary>
        public void UpgradeOpen()
        {
            if (OpenForWrite)
                throw new InvalidOperationException("eWasOpenForWrite");
            OpenForWrite = true;
        }

        /// <summary>
        /// Setting it replaces the XData of each application the buffer names (code 1001 starts an
        /// application's items); an application named without items loses its XData. Each
        /// application must be registered in the RegApp table, and a string (code 1000) holds at
        /// most 255 characters.
        /// </summary>
        public ResultBuffer XData
        {
            set
            {
                TypedValue[] items = value.AsArray();
                for (int start = 0; start < items.Length; )
                {
                    string app = (string)items[start].Value;
                    if (items[start].TypeCode != 1001 || !Database.RegAppTable.Has(app))
                        throw new InvalidOperationException("eRegappIdNotFound: " + items[start].Value);
                    int end = start + 1;
                    while (end < items.Length && items[end].TypeCode != 1001)
                    {
                        if (items[end].TypeCode == 1000 && ((string)items[end].Value).Length > 255)
                            throw new InvalidOperationException("eInvalidInput: XData string longer than 255 characters");
                        end++;
                    }
                    xData.RemoveAll(v => (string)v[0].Value == app);
                    if (end > start + 1)
                        xData.Add(items.Skip(start).Take(end - start).ToArray());
                    start = end;
                }
            }
        }

        public ResultBuffer GetXDataForApplication(string appName)
        {
            TypedValue[] items = xData.FirstOrDefault(v => (string)v[0].Value == appName);
            return items == null ? null : new ResultBuffer(items);
        }

        public void Dispose()
        {
        }
    }

    public class Entity : DBObject
    {
    }

    public class MText : Entity
    {
        public string Contents { get; set; }
        public Point3d Location { get; set; }
        public Vector3d Direction { get; set; }
        public double Width { get; set; }
        public double LineSpacingDistance { get; set; }
        public ObjectId TextStyleId { get; set; }
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Adds the object to the database if it is new, and replaces an entry of the same key.</summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            return entries[searchKey] = newValue.Database == null ? Database.Add(newValue) : newValue.ObjectId;
        }

        public ObjectId GetAt(string entryName)
        {
            ObjectId id;
            if (!entries.TryGetValue(entryName, out id))
                throw new KeyNotFoundException("eKeyNotFound: " + entryName);
            return id;
        }
    }

    public class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class SymbolTable : DBObject
    {
        private readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();

        public bool Has(string key) => records.Any(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));

        public ObjectId this[string key] => records.First(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase)).ObjectId;

        public ObjectId Add(SymbolTableRecord value)
        {
            records.Add(value);
            return Database.Add(value);
        }
    }

    public class RegAppTable : SymbolTable
    {
    }

    public class RegAppTableRecord : SymbolTableRecord
    {
    }

    public class TextStyleTable : SymbolTable
    {
    }

    public class BlockTableRecord : SymbolTableRecord
    {
        public const string ModelSpace = "*Model_Space";

        public ObjectId AppendEntity(Entity entity) => Database.Add(entity);
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) => db.ModelSpace.ObjectId;
    }

    public class Database
    {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        private long nextHandle = 0x10;

        public Database()
        {
            TransactionManager = new TransactionManager();
            Add(RegAppTable = new RegAppTable());
            Add(TextStyleTable = new TextStyleTable());
            Add(ModelSpace = new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
        }

        internal RegAppTable RegAppTable { get; }
        internal TextStyleTable TextStyleTable { get; }
        internal BlockTableRecord ModelSpace { get; }

        public TransactionManager TransactionManager { get; }

        public ObjectId RegAppTableId => RegAppTable.ObjectId;

        public ObjectId TextStyleTableId => TextStyleTable.ObjectId;

        /// <summary>The object of the handle; an unknown handle throws.</summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            DBObject dbObject;
            // In this stub createIfNotFound and identifier are ignored, so an unknown handle
            // throws even when createIfNotFound is true; AutoCAD returns a new id in that case.
            if (!objects.TryGetValue(objHandle.Value, out dbObject))
                throw new KeyNotFoundException("eUnknownHandle: " + objHandle);
            return dbObject.ObjectId;
        }

        internal ObjectId Add(DBObject dbObject)
        {
            dbObject.Database = this;
            dbObject.Handle = new Handle(nextHandle++);
            objects[dbObject.Handle.Value] = dbObject;
            return dbObject.ObjectId;
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    /// <summary>Objects opened for write stay so until the transaction ends.</summary>
    public class Transaction : IDisposable
    {
        private readonly List<DBObject> opened = new List<DBObject>();

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.IsNull)
                throw new ArgumentNullException(nameof(id), "eNullObjectId");
            opened.Add(id.Object);
            id.Object.OpenForWrite |= mode == OpenMode.ForWrite;
            return id.Object;
        }

        /// <summary>
        /// Empty in this stub, because objects are already in the database once added; in AutoCAD
        /// this call hands the new object to the transaction.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        public void Abort()
        {
        }

        /// <summary>
        /// Here disposing only clears the write flags; in AutoCAD, disposing a transaction that was
        /// not committed aborts it.
        /// </summary>
        public void Dispose()
        {
            opened.ForEach(o => o.OpenForWrite = false);
        }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IEnumerable, IDisposable
    {
        private readonly List<TypedValue> values;

        public ResultBuffer(params TypedValue[] values)
        {
            this.values = values.ToList();
        }

        public void Add(TypedValue value) => values.Add(value);

        public TypedValue[] AsArray() => values.ToArray();

        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(values);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ResultBufferEnumerator : IEnumerator
    {
        private readonly List<TypedValue> values;
        private int index = -1;

        internal ResultBufferEnumerator(List<TypedValue> values)
        {
            this.values = values;
        }

        public TypedValue Current => values[index];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++index < values.Count;

        public void Reset() => index = -1;
    }
}

namespace Autodesk.AutoCAD.DatabaseServices.Filters
{
    public abstract class Filter : DBObject
    {
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public abstract class Drawable
    {
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Vector3d MultiplyBy(double value) => new Vector3d(X * value, Y * value, Z * value);
    }
}
