/*
 * Extension methods on IExplore that resolve documents and versions from a DVO id and turn
 * attribute edits into property-update requests. Lookups dispatch on the id's first letter,
 * upper-cased: ids starting with D are documents, V are versions, and any other id is fetched as
 * an info object whose VersionId is then followed. Every attribute overload funnels into
 * SetAttribute or ChangeAttribute, which build one action DTO and pass it to the private Update,
 * so each call sends a single PropertyUpdateDTO covering all given ids.
 */
namespace Zalvavia.Workflow.Connector
{
    using System.Collections.Generic;
    using System.Linq;
    using Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1;
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
    using PropertyUpdateActionDTO = Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.PropertyUpdateActionDTO;

    public static class ExploreExtensions
    {
        public static DocumentDTO GetDocument(
            this IExplore explore,
            string dvoId,
            bool includeChildren = false)
        {
            // dvoId must be non-null and non-empty, since its first character is read directly.
            // With includeChildren the document is found by a search on the 1ID attribute;
            // otherwise a plain Get by id is used, and a result of another type becomes null.
            switch (char.ToUpper(dvoId[0]))
            {
                case 'D': return includeChildren ? explore.Search(new SearchCriteria() { PermissionType = SearchPermissionType.Default, Condition = new SearchAttributeCondition() { Key = "1ID", Value = dvoId } }.CriteriaString).Items.FirstOrDefault() as DocumentDTO : explore.Get(new[] { dvoId }).FirstOrDefault() as DocumentDTO;
                default:
                    {
                        // A non-document id reaches its document through a version: for example a
                        // V id yields a VersionDTO whose DocumentId starts a second call that
                        // takes the D branch. A missing version returns null.
                        var version = explore.GetVersion(dvoId);
                        if (version == null)
                            return null;
                        return explore.GetDocument(version.DocumentId, includeChildren);
                    }
            }
        }

        public static VersionDTO GetVersion(this IExplore explore, string dvoId, bool includeChildren = false)
        {
            switch (char.ToUpper(dvoId[0]))
            {
                // A document id has no single version to return here, so the result is null.
                case 'D':
                    return null;
                case 'V':
                    // With includeChildren the version is found by searching the 2ID attribute,
                    // and the first version of the first document in the result is returned, or
                    // null if no document comes back.
                    return includeChildren ? explore.Search(new SearchCriteria() { PermissionType = SearchPermissionType.Default, Condition = new SearchAttributeCondition() { Key = "2ID", Value = dvoId } }.CriteriaString).Items.FirstOrDefault() as DocumentDTO is { } document ? document.Versions.FirstOrDefault() : null : explore.Get(new[] { dvoId }).FirstOrDefault() as VersionDTO;
                default:
                    {
                        // Any other id is loaded as an info object and its VersionId is resolved
                        // recursively; null if nothing is found.
                        var infoObject = explore.Get(new[] { dvoId }).FirstOrDefault() as InfoObjectDTO;
                        return infoObject == null ? null : explore.GetVersion(infoObject.VersionId, includeChildren);
                    }
            }
        }

        public static void SetAttribute(this IExplore explore, string dvoId, string key, object value)
        {
            explore.SetAttribute(new[] { dvoId }, key, new[] { value });
        }

        public static void SetAttribute(this IExplore explore, string dvoId, string key, IEnumerable<object> values, bool automaticallySelectLevel)
        {
            explore.SetAttribute(new[] { dvoId }, key, values, automaticallySelectLevel);
        }

        public static void SetAttribute(this IExplore explore, IEnumerable<string> dvoIds, string key, object value)
        {
            explore.SetAttribute(dvoIds, key, new[] { value });
        }

        public static void SetAttribute(this IExplore explore, IEnumerable<string> dvoIds, string key, IEnumerable<object> values)
        {
            explore.SetAttribute(dvoIds, key, values, false);
        }

        public static void SetAttribute(this IExplore explore, IEnumerable<string> dvoIds, string key, IEnumerable<object> values, bool automaticallySelectLevel)
        {
            // A null values sequence becomes a null Value. AutoLevel is sent only when
            // automaticallySelectLevel is true; the overloads without that flag send None.
            var action =
                new SetAttributeActionDTO()
                {
                    Key = key,
                    Value = values?.ToArray(),
                    Options = automaticallySelectLevel ? AttributeUpdateActionOptionsDTO.AutoLevel : AttributeUpdateActionOptionsDTO.None
                };
            explore.Update(dvoIds, action);
        }

        public static void AddToAttribute(this IExplore explore, string dvoId, string key, object value)
        {
            explore.AddToAttribute(dvoId, key, new[] { value });
        }

        public static void AddToAttribute(this IExplore explore, string dvoId, string key, IEnumerable<object> values)
        {
            explore.AddToAttribute(new[] { dvoId }, key, values);
        }

        public static void AddToAttribute(this IExplore explore, IEnumerable<string> dvoIds, string key, IEnumerable<object> values)
        {
            // Adding is a change with nothing to remove; RemoveFromAttribute mirrors this with
            // null add values.
            explore.ChangeAttribute(
                dvoIds,
                key,
                values,
                null);
        }

        public static void RemoveFromAttribute(this IExplore explore, string dvoId, string key, object value)
        {
            explore.RemoveFromAttribute(dvoId, key, new[] { value });
        }

        public static void RemoveFromAttribute(this IExplore explore, string dvoId, string key, IEnumerable<object> values)
        {
            explore.RemoveFromAttribute(new[] { dvoId }, key, values);
        }

        public static void RemoveFromAttribute(this IExplore explore, IEnumerable<string> dvoIds, string key, IEnumerable<object> values)
        {
            explore.ChangeAttribute(dvoIds, key, null, values);
        }

        public static void ChangeAttribute(
            this IExplore explore,
            IEnumerable<string> dvoIds,
            string key,
            IEnumerable<object> addValues,
            IEnumerable<object> removeValues)
        {
            var action = new ChangeAttributeActionDTO()
            {
                Key = key,
                AddValue = addValues?.ToArray(),
                RemoveValue = removeValues?.ToArray()
            };

            explore.Update(dvoIds, action);
        }

        private static void Update(
            this IExplore explore,
            IEnumerable<string> dvoIds,
            params PropertyUpdateActionDTO[] actions)
        {
            // All actions apply to all ids in this one update, which is sent as a one-element
            // array.
            var update = new PropertyUpdateDTO()
            {
                Actions = actions.ToArray(),
                Ids = dvoIds.ToArray()
            };

            explore.Update(new[] { update });
        }
    }
}
