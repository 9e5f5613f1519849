/*
 * Wraps a Repository<T> for services. Writes catch every exception, log it and return false, while
 * reads let exceptions through and return lists that are already filled. The parameterless
 * constructor uses a plain Repository<T>, and subclasses may pass a specialised one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyviVia.ManagementSuite.Data;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess.Repositories.Base;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Base
{
    /// <summary>Common reads and writes of a service over its repository; a failed write logs and returns false.</summary>
    public class ServiceBase<T> where T : Exportable, new()
    {
        private readonly Repository<T> _repository;

        public ServiceBase() : this(new Repository<T>())
        {
        }

        public ServiceBase(Repository<T> repository)
        {
            _repository = repository;
        }

        public virtual bool Save(T entity)
        {
            try
            {
                return _repository.Save(entity);
            }
            catch (Exception e)
            {
                // The null-conditional access keeps a null entity from throwing again inside the
                // handler; such an entity is logged with an empty name and ID.
                PatchAutomationLog.Log.Error($"{GetType().Name} could not save {typeof(T).Name} {entity?.Name} (ID:{entity?.ID}): {e.Message}");
                return false;
            }
        }

        public virtual bool Delete(T entity)
        {
            try
            {
                return _repository.Delete(entity);
            }
            catch (Exception e)
            {
                PatchAutomationLog.Log.Error($"{GetType().Name} could not delete {typeof(T).Name} {entity?.Name} (ID:{entity?.ID}): {e.Message}");
                return false;
            }
        }

        public virtual T GetById(int id) => _repository.GetById(id);

        public virtual T GetById(int id, bool deep) => _repository.GetById(id, deep);

        /// <summary>
        /// ToList runs the query now, so callers can enumerate the result more than once without
        /// reading the database again.
        /// </summary>
        public virtual IEnumerable<T> GetAll() => _repository.GetAll().ToList();

        public virtual IEnumerable<T> GetAll(bool deep) => _repository.GetAll(deep).ToList();

        public virtual IEnumerable<T> GetByCriteria(string criteria, bool usePagination, params object[] values)
            => _repository.GetByCriteria(criteria, usePagination, values).ToList();

        public virtual IEnumerable<T> GetByQuery(string sql, DBLoadSaveLevel level, object[] values)
            => _repository.GetByQuery(sql, level, values).ToList();

        /// <summary>Saves every entity; false when one of them was not saved.</summary>
        public virtual bool BulkUpdate(List<T> entities)
        {
            bool all = true;
            foreach (var entity in entities)
                all &= Save(entity);
            return all;
        }
    }
}
