// Stand-in for VNDBUtils: a project's fields and a choice field's list, as kept in StubData.json.
using System.Collections.Generic;
using System.Linq;
using VNDBUtils.DataObjects;

namespace VNDBUtils
{
    public interface IChoiceValue
    {
        int ID { get; }
    }

    public class VNFieldCollection : List<VNField>
    {
        public VNField GetFieldByName(string name)
        {
            return this.FirstOrDefault(f => f.Name == name);
        }
    }

    public class VNField
    {
        public string Name { get; set; }
        public VNChoiceList Choices { get; set; }

        public VNChoiceList GetChoiceList()
        {
            return Choices;
        }
    }

    public class VNChoiceList : List<ChoiceValue>
    {
        /// <summary>
        /// The choices whose column (a ChoiceValue property, e.g. Short_Name) equals the value.
        /// </summary>
        public IEnumerable<IChoiceValue> MatchValue(string column, string value)
        {
            return this.Where(c => value == typeof(ChoiceValue).GetProperty(column).GetValue(c)?.ToString());
        }
    }
}

namespace VNDBUtils.DataObjects
{
    public class ChoiceValue : IChoiceValue
    {
        public int ID { get; set; }
        public string Short_Name { get; set; }
    }
}
