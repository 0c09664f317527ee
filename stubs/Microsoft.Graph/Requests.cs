// Stand-in for the request classes of the Microsoft.Graph v4 SDK (see Entities.cs for why): one
// generic request for an entity and one for a collection, with the $select, GET and POST the
// project calls. The answers come from the in-memory tenant through GraphServiceClient.SendAsync.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public class GraphRequest<T> where T : Entity, new()
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly Func<T> get;
        private string[] select;

        internal GraphRequest(GraphServiceClient client, string url, Func<T> get)
        {
            this.client = client;
            this.url = url;
            this.get = get;
        }

        /// <summary>$select: the answer carries only the named properties.</summary>
        public GraphRequest<T> Select(Expression<Func<T, object>> selectExpression)
        {
            select = SelectedNames(selectExpression);
            return this;
        }

        public Task<T> GetAsync() => client.SendAsync(HttpMethod.Get, url, () => Project(get(), select));

        internal static string[] SelectedNames(LambdaExpression selectExpression)
        {
            var body = selectExpression.Body is UnaryExpression convert ? convert.Operand : selectExpression.Body;
            var members = body is NewExpression anonymous ? anonymous.Arguments : (IEnumerable<Expression>)new[] { body };
            return members.Select(m => ((MemberExpression)(m is UnaryExpression u ? u.Operand : m)).Member.Name).ToArray();
        }

        /// <summary>
        /// Without a $select, this stub answers with a copy of every property of the stored entity,
        /// whereas Graph itself returns only a default set of properties for some entity types,
        /// such as users.
        /// </summary>
        internal static T Project(T entity, string[] select)
        {
            if (select == null)
            {
                return entity.Copy<T>();
            }
            var projected = new T();
            foreach (var name in select)
            {
                var property = typeof(T).GetProperty(name);
                property.SetValue(projected, property.GetValue(entity));
            }
            return projected;
        }
    }

    public class GraphCollectionRequest<T, TPage> where T : Entity, new() where TPage : CollectionPage<T>, new()
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly Func<IEnumerable<T>> get;
        private readonly Func<T, T> add;
        private string[] select;

        internal GraphCollectionRequest(GraphServiceClient client, string url, Func<IEnumerable<T>> get, Func<T, T> add = null)
        {
            this.client = client;
            this.url = url;
            this.get = get;
            this.add = add;
        }

        public GraphCollectionRequest<T, TPage> Select(Expression<Func<T, object>> selectExpression)
        {
            select = GraphRequest<T>.SelectedNames(selectExpression);
            return this;
        }

        public Task<TPage> GetAsync() => client.SendAsync(HttpMethod.Get, url, () =>
        {
            var page = new TPage();
            page.AddRange(get().Select(e => GraphRequest<T>.Project(e, select)));
            return page;
        });

        /// <summary>POST to the collection; collections that take no POST answer 405 as Graph does.</summary>
        public Task<T> AddAsync(T item) => client.SendAsync(HttpMethod.Post, url, () =>
        {
            if (add == null)
            {
                throw new ServiceException(new Error { Code = "BadRequest", Message = "Unsupported request." }, HttpStatusCode.MethodNotAllowed);
            }
            return add(item).Copy<T>();
        });
    }
}
