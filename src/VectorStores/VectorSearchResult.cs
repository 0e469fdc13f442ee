/*
 * A search hit, with its similarity score and the metadata stored with the vector.
 */
using System.Collections.Generic;

namespace Ixtetor.AIManagement.VectorStores;

public class VectorSearchResult
{
    public float Score { get; set; }

    public IDictionary<string, object> Metadata { get; set; } = new Dictionary<string, object>();
}
