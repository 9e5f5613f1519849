using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyviVia.ManagementSuite.Data;

namespace Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess.Repositories.Base
{
    /// <summary>
    /// Reads and writes one kind of entity in its table. Criteria are the part after WHERE, with the
    /// table aliased e and values as @1, @2, ... (given in that order after the criteria).
    /// </summary>
    public class Repository<T> where T : Exportable, new()
    {
        private static readonly Regex Numbered = new Regex(@"@(\d+)");

        protected T Sample { get; } = new T();

        public virtual T GetById(int id, bool deep = false)
        {
            return Exportable.LoadFromDB(typeof(T), id) as T;
        }

        public virtual IEnumerable<T> GetAll(bool deep = false)
        {
            return Exportable.LoadFromDBWithSQL(typeof(T), Sample.SelectPrefix + "ORDER BY e." + Sample.IDColumn).Cast<T>();
        }

        public virtual IEnumerable<T> GetByCriteria(string criteria, bool usePagination, params object[] values)
        {
            string sql = Sample.SelectPrefix + "WHERE " + ToPositional(criteria, values, out object[] ordered);
            return Exportable.LoadFromDBWithSQL(typeof(T), sql, ordered).Cast<T>();
        }

        public virtual IEnumerable<T> GetByQuery(string sql, DBLoadSaveLevel level, object[] values)
        {
            return Exportable.LoadFromDBWithSQL(typeof(T), sql, values ?? new object[0]).Cast<T>();
        }

        public virtual bool Save(T entity)
        {
            return !string.IsNullOrEmpty(entity.SaveToDB(DBLoadSaveLevel.TaskInstance));
        }

        public virtual bool Delete(T entity)
        {
            entity.DeleteFromDB();
            return true;
        }

        /// <summary>Rewrites @n markers as positional ? markers, with the values in the order they appear.</summary>
        public static string ToPositional(string criteria, object[] values, out object[] ordered)
        {
            var list = new List<object>();
            string sql = Numbered.Replace(criteria, m =>
            {
                list.Add(values[int.Parse(m.Groups[1].Value) - 1]);
                return "?";
            });
            ordered = list.ToArray();
            return sql;
        }
    }
}
