// Stand-in for the QuaraNo framework (QuaraNo.Orm), which is not to be had: an in-memory table,
// kept for the process, takes the database's place.
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{
    public class EntityHelper : IDisposable
    {
        private static readonly List<object> Rows = new List<object>();

        public static EntityHelper Create()
        {
            return new EntityHelper();
        }

        public List<T> FetchCollection<T>(EntityFilter filter)
        {
            return Rows.OfType<T>().Where(row => filter.Matches(row)).ToList();
        }

        public void Insert(object entity)
        {
            Rows.Add(entity);
        }

        public void Dispose()
        {
        }
    }
}

namespace QuaraNo.Orm.Entities
{
    public interface iEntityField
    {
        string Name { get; }
    }

#pragma warning disable CS0660, CS0661 // == makes a filter, not an equality test
    /// <summary>
    /// A property of an entity; comparing it with a value gives the filter that FetchCollection
    /// takes.
    /// </summary>
    public class EntityField : iEntityField
    {
        public EntityField(string name)
        {
            Name = name;
        }

        public string Name { get; }

        private object ValueOf(object entity)
        {
            return entity.GetType().GetProperty(Name).GetValue(entity);
        }

        public static EntityFilter operator ==(EntityField field, object value)
        {
            return new EntityFilter(entity => Equals(field.ValueOf(entity), value));
        }

        public static EntityFilter operator !=(EntityField field, object value)
        {
            return new EntityFilter(entity => !Equals(field.ValueOf(entity), value));
        }
    }

    public class EntityFilter
    {
        public readonly Func<object, bool> Matches;

        public EntityFilter(Func<object, bool> matches)
        {
            Matches = matches;
        }
    }
}
