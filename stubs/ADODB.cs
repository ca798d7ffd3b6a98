// Stand-in for the ADODB Recordset: a client-side recordset of appended fields that Save
// persists in ADO's XML format (schema, then one z:row per record); Save fails when the file exists.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ADODB
{
    public enum CursorLocationEnum { adUseClient = 3 }
    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenDynamic = 2 }
    public enum LockTypeEnum { adLockUnspecified = -1, adLockOptimistic = 3 }
    public enum DataTypeEnum { adVarChar = 200 }
    public enum FieldAttributeEnum { adFldUnspecified = -1 }
    public enum PersistFormatEnum { adPersistXML = 1 }

    public class Recordset
    {
        private readonly List<object[]> _rows = new List<object[]>();
        internal object[] _current;

        public Recordset()
        {
            Fields = new Fields(this);
        }

        public object ActiveConnection { get; set; }
        public CursorLocationEnum CursorLocation { get; set; }
        public CursorTypeEnum CursorType { get; set; }
        public LockTypeEnum LockType { get; set; }
        public Fields Fields { get; private set; }

        /// <summary>
        /// Empty in this stub, so records can be added without opening. In ADO, calling AddNew on a
        /// recordset that was never opened fails.
        /// </summary>
        public void Open(object source, object activeConnection, CursorTypeEnum cursorType, LockTypeEnum lockType, int options)
        {
        }

        /// <summary>
        /// The fieldList and values arguments are ignored here, unlike ADO, where they set the new
        /// record's fields at once.
        /// </summary>
        public void AddNew(object fieldList, object values)
        {
            _current = new object[Fields.Count];
            _rows.Add(_current);
        }

        /// <summary>
        /// Empty in this stub: field values go straight into the row, whereas ADO keeps an edit
        /// pending until Update.
        /// </summary>
        public void Update(object fields, object values)
        {
        }

        public void Save(object destination, PersistFormatEnum persistFormat)
        {
            string path = destination.ToString();
            if (File.Exists(path))
            {
                throw new IOException("File already exists: " + path);
            }
            XNamespace s = "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882", dt = "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882",
                rs = "urn:schemas-microsoft-com:rowset", z = "#RowsetSchema";
            var schema = new XElement(s + "ElementType", new XAttribute("name", "row"), new XAttribute("content", "eltOnly"),
                Fields.Select((f, i) => new XElement(s + "AttributeType", new XAttribute("name", f.Name), new XAttribute(rs + "number", i + 1),
                    new XElement(s + "datatype", new XAttribute(dt + "type", "string"), new XAttribute(rs + "dbtype", "str"), new XAttribute(dt + "maxLength", f.DefinedSize)))),
                new XElement(s + "extends", new XAttribute("type", "rs:rowbase")));
            var data = new XElement(rs + "data", _rows.Select(r => new XElement(z + "row",
                Fields.Where(f => r[f._index] != null).Select(f => new XAttribute(f.Name, r[f._index])))));
            new XElement("xml", new XAttribute(XNamespace.Xmlns + "s", s), new XAttribute(XNamespace.Xmlns + "dt", dt),
                new XAttribute(XNamespace.Xmlns + "rs", rs), new XAttribute(XNamespace.Xmlns + "z", z),
                new XElement(s + "Schema", new XAttribute("id", "RowsetSchema"), schema), data).Save(path);
        }
    }

    public class Fields : List<Field>
    {
        private readonly Recordset _recordset;

        internal Fields(Recordset recordset)
        {
            _recordset = recordset;
        }

        public Field this[object index]
        {
            get { return this.First(f => f.Name == index.ToString()); }
        }

        public void Append(object name, DataTypeEnum type, int definedSize, FieldAttributeEnum attrib)
        {
            Add(new Field { Name = name.ToString(), DefinedSize = definedSize, _recordset = _recordset, _index = Count });
        }
    }

    public class Field
    {
        internal Recordset _recordset;
        internal int _index;

        public string Name { get; internal set; }
        public int DefinedSize { get; internal set; }

        public object Value
        {
            get { return _recordset._current[_index]; }
            set { _recordset._current[_index] = value; }
        }
    }
}
