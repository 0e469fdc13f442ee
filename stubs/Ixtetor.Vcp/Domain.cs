// Stand-in for the Ixtetor.Vcp framework: entities, their change event, domain services and the
// repositories, which keep every entity in memory, one store per entity type for the life of the
// application.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Domain.Entities;
using Ixtetor.Vcp.Domain.Entities.Events;
using Ixtetor.Vcp.EventBus;
using Ixtetor.Vcp.Guids;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixtetor.Vcp.Domain.Entities
{
    public abstract class Entity
    {
        public abstract object[] GetKeys();
    }

    public abstract class Entity<TKey> : Entity
    {
        public virtual TKey Id { get; protected internal set; } = default!;

        protected Entity()
        {
        }

        protected Entity(TKey id)
        {
            Id = id;
        }

        public override object[] GetKeys() => [Id!];
    }

    public abstract class BasicAggregateRoot<TKey> : Entity<TKey>
    {
        protected BasicAggregateRoot()
        {
        }

        protected BasicAggregateRoot(TKey id) : base(id)
        {
        }
    }

    public class EntityNotFoundException(Type entityType, object? id)
        : Exception($"There is no entity {entityType.Name} with the id {id}.");
}

namespace Ixtetor.Vcp.Domain.Entities.Auditing
{
    public abstract class AuditedAggregateRoot<TKey> : BasicAggregateRoot<TKey>
    {
        protected AuditedAggregateRoot()
        {
        }

        protected AuditedAggregateRoot(TKey id) : base(id)
        {
        }
    }

    public abstract class CreationAuditedEntity : Entity;
}

namespace Ixtetor.Vcp.Domain.Entities.Events
{
    /// <summary>
    /// Published after an entity is inserted, updated or deleted.
    /// </summary>
    public class EntityChangedEventData<TEntity>(TEntity entity)
    {
        public TEntity Entity { get; } = entity;
    }
}

namespace Ixtetor.Vcp.Domain.Services
{
    public abstract class DomainService : ITransientDependency, IHasLazyServiceProvider
    {
        public IServiceProvider LazyServiceProvider { get; set; } = null!;

        protected IGuidGenerator GuidGenerator => LazyServiceProvider.GetRequiredService<IGuidGenerator>();

        protected ILogger Logger => LazyServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType().FullName!);
    }
}

namespace Ixtetor.Vcp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : Entity<TKey>
    {
        Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);

        Task<TEntity> GetAsync(TKey id, CancellationToken cancellationToken = default);

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);

        Task<long> GetCountAsync(CancellationToken cancellationToken = default);

        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Holds one list per entity type, shared by every repository of the application.
    /// </summary>
    public class InMemoryDataStore : ISingletonDependency
    {
        private readonly ConcurrentDictionary<Type, object> _tables = new();

        public List<TEntity> Table<TEntity>() => (List<TEntity>)_tables.GetOrAdd(typeof(TEntity), _ => new List<TEntity>());
    }

    /// <summary>
    /// The repository of every entity. Entities are kept as they are, so a change to a loaded entity
    /// is in the store at once; inserts, updates and deletes publish EntityChangedEventData.
    /// </summary>
    public class InMemoryRepository<TEntity, TKey> : IRepository<TEntity, TKey>, IHasLazyServiceProvider
        where TEntity : Entity<TKey>
    {
        public InMemoryRepository()
        {
        }

        public InMemoryRepository(IServiceProvider serviceProvider)
        {
            LazyServiceProvider = serviceProvider;
        }

        public IServiceProvider LazyServiceProvider { get; set; } = null!;

        protected List<TEntity> Table => LazyServiceProvider.GetRequiredService<InMemoryDataStore>().Table<TEntity>();

        /// <summary>
        /// A snapshot of the store to query.
        /// </summary>
        protected IQueryable<TEntity> GetQueryable()
        {
            var table = Table;
            lock (table)
            {
                return table.ToList().AsQueryable();
            }
        }

        public virtual Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
            => Task.FromResult(GetQueryable().FirstOrDefault(predicate));

        public virtual async Task<TEntity> GetAsync(TKey id, CancellationToken cancellationToken = default)
            => await FindAsync(e => Equals(e.Id, id), cancellationToken) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public virtual Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
            => Task.FromResult(GetQueryable().Where(predicate).ToList());

        public virtual Task<long> GetCountAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(GetQueryable().LongCount());

        public virtual async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            if (entity is Entity<Guid> guidEntity && guidEntity.Id == Guid.Empty)
            {
                guidEntity.Id = LazyServiceProvider.GetRequiredService<IGuidGenerator>().Create();
            }

            var table = Table;
            lock (table)
            {
                table.Add(entity);
            }

            await PublishChangedAsync(entity);
            return entity;
        }

        public virtual async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var table = Table;
            lock (table)
            {
                var index = table.FindIndex(e => Equals(e.Id, entity.Id));
                if (index >= 0)
                {
                    table[index] = entity;
                }
            }

            await PublishChangedAsync(entity);
            return entity;
        }

        public virtual async Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var table = Table;
            lock (table)
            {
                table.RemoveAll(e => Equals(e.Id, entity.Id));
            }

            await PublishChangedAsync(entity);
        }

        public virtual async Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            foreach (var entity in entities)
            {
                await DeleteAsync(entity, autoSave, cancellationToken);
            }
        }

        protected Task PublishChangedAsync(TEntity entity)
            => LazyServiceProvider.GetRequiredService<ILocalEventBus>().PublishAsync(new EntityChangedEventData<TEntity>(entity));
    }
}
