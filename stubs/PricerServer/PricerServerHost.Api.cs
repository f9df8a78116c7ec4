// Stand-in replacement of the Pricer electronic-shelf-label web service: the items and labels
// resources (paths relative to ApiPath). Called under the Sync lock, one request at a time.
using System.Collections.Specialized;
using System.Text.Json.Nodes;

namespace PricerServer;

public sealed partial class PricerServerHost
{
    // ---- items ----

    /// <summary>projection L adds "links"; any other projection leaves out links and properties.</summary>
    JsonObject ItemJson(string itemId, string projection)
    {
        var o = (JsonObject)Items[itemId].DeepClone();
        if (projection == "L") o["links"] = LinksJson(Links.Where(l => l.ItemId == itemId));
        else o.Remove("properties");
        return o;
    }

    static JsonArray LinksJson(IEnumerable<EslLink> links) => new JsonArray(links.Select(l => (JsonNode)new JsonObject
    {
        ["barcode"] = l.Barcode, ["itemId"] = l.ItemId, ["displayPosition"] = l.DisplayPosition, ["facings"] = l.Facings,
    }).ToArray());

    /// <summary>GET items?projection=P[&amp;start=N][&amp;limit=N]: items by itemId, start skipped, limit 0 = all.</summary>
    Reply GetItems(NameValueCollection query)
    {
        int.TryParse(query["start"], out int start);
        int.TryParse(query["limit"], out int limit);
        var ids = Items.Keys.OrderBy(k => k, StringComparer.Ordinal).Skip(Math.Max(start, 0));
        if (limit > 0) ids = ids.Take(limit);
        return new Reply(200, new JsonArray(ids.Select(id => (JsonNode)ItemJson(id, query["projection"])).ToArray()));
    }

    Reply GetItem(string itemId, string projection) =>
        Items.ContainsKey(itemId) ? new Reply(200, ItemJson(itemId, projection)) : Error(404, $"Item {itemId} not found");

    /// <summary>PATCH items/{id} with one item object: adds or updates it (fields sent replace the stored
    /// ones; "links" is ignored, links are made through labels) and answers a request id for items-result.</summary>
    Reply PatchItem(string itemId, string body)
    {
        if (ParseJson(body) is not JsonObject sent) return Error(400, "Body must be an item object");
        string sentId = Str(sent, "itemId");
        if (sentId != null && sentId != itemId) return Error(400, $"itemId '{sentId}' does not match the path '{itemId}'");

        bool created = !Items.TryGetValue(itemId, out var stored);
        if (created) Items[itemId] = stored = new JsonObject();
        foreach (var (key, value) in sent)
            if (key != "links") stored[key] = value?.DeepClone();
        stored["itemId"] = itemId;
        stored["lastUpdated"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z[UTC]'");

        int requestId = ++lastRequestId;
        itemResults[requestId] = new JsonObject
        {
            ["status"] = "COMPLETED",
            ["itemErrorCount"] = 0,
            ["itemResults"] = new JsonArray(new JsonObject
            {
                ["itemId"] = itemId, ["status"] = created ? "CREATED" : "UPDATED", ["errors"] = new JsonArray(),
            }),
        };
        return Accepted(requestId);
    }

    /// <summary>DELETE items/{id}: removes the item and unlinks its labels.</summary>
    Reply DeleteItem(string itemId)
    {
        if (!Items.Remove(itemId)) return Error(404, $"Item {itemId} not found");
        Links.RemoveAll(l => l.ItemId == itemId);
        return Accepted(++lastRequestId);
    }

    /// <summary>DELETE items/{id}/links: unlinks every label of the item; the item and labels stay.</summary>
    Reply DeleteItemLinks(string itemId)
    {
        if (!Items.ContainsKey(itemId)) return Error(404, $"Item {itemId} not found");
        Links.RemoveAll(l => l.ItemId == itemId);
        return Accepted(++lastRequestId);
    }

    Reply GetResult(Dictionary<int, JsonObject> results, string requestId) =>
        int.TryParse(requestId, out int n) && results.TryGetValue(n, out var r)
            ? new Reply(200, r.DeepClone())
            : Error(404, $"Request {requestId} not found");

    // ---- labels ----

    /// <summary>PATCH labels with one label object (or an array of them): creates unknown labels and, when
    /// "links" is given, replaces the label's links. A link to an unknown item is not made; its result says
    /// ITEM_NOT_FOUND and the request's status is FAILED, otherwise COMPLETED.</summary>
    Reply PatchLabels(string body)
    {
        var sent = ParseJson(body);
        var labels = sent is JsonArray a ? a.ToList() : new List<JsonNode> { sent };
        if (labels.Count == 0 || labels.Any(n => string.IsNullOrEmpty(Str(n as JsonObject, "barcode"))))
            return Error(400, "Each label needs a barcode");

        var results = new JsonArray();
        bool failed = false;
        foreach (JsonObject o in labels)
        {
            string barcode = Str(o, "barcode");
            if (!Labels.TryGetValue(barcode, out var label)) Labels[barcode] = label = new EslLabel { Barcode = barcode };
            label.ModelName = Str(o, "modelName") ?? label.ModelName;
            label.PlLocation = Str(o, "plLocation") ?? label.PlLocation;
            if (o["links"] is not JsonArray links)
            {
                results.Add(new JsonObject { ["barcode"] = barcode, ["itemId"] = null, ["status"] = "UPDATED" });
                continue;
            }
            Links.RemoveAll(l => l.Barcode == barcode);
            foreach (var link in links.OfType<JsonObject>())
            {
                string itemId = Str(link, "itemId");
                bool known = itemId != null && Items.ContainsKey(itemId);
                if (known)
                    Links.Add(new EslLink
                    {
                        Barcode = barcode, ItemId = itemId, DisplayPosition = Int(link, "displayPosition"), Facings = Str(link, "facings"),
                    });
                failed |= !known;
                results.Add(new JsonObject { ["barcode"] = barcode, ["itemId"] = itemId, ["status"] = known ? "LINKED" : "ITEM_NOT_FOUND" });
            }
        }
        int requestId = ++lastRequestId;
        labelResults[requestId] = new JsonObject { ["status"] = failed ? "FAILED" : "COMPLETED", ["results"] = results };
        return Accepted(requestId);
    }

    /// <summary>GET labels/{barcode}?projection=P: projection L adds "links".</summary>
    Reply GetLabel(string barcode, string projection)
    {
        if (!Labels.TryGetValue(barcode, out var label)) return Error(404, $"Label {barcode} not found");
        var o = new JsonObject { ["barcode"] = label.Barcode, ["modelName"] = label.ModelName, ["plLocation"] = label.PlLocation };
        if (projection == "L") o["links"] = LinksJson(Links.Where(l => l.Barcode == barcode));
        return new Reply(200, o);
    }

    /// <summary>POST labels/{barcode}/flash with {duration (seconds), realTime, color, flashType}:
    /// 200 and counted; 404 for an unknown label; 400 for a duration over 30 minutes.</summary>
    Reply Flash(string barcode, string body)
    {
        if (!Labels.TryGetValue(barcode, out var label)) return Error(404, $"Label {barcode} not found");
        if (ParseJson(body) is not JsonObject p) return Error(400, "Body must be flash parameters");
        int duration = Int(p, "duration");
        if (duration > 30 * 60) return Error(400, "Duration cannot exceed 30 minutes");
        label.Flashes.Add(new EslFlash
        {
            Duration = duration, RealTime = Bool(p, "realTime"), Color = Str(p, "color"), FlashType = Int(p, "flashType"), At = DateTime.Now,
        });
        return new Reply(200, null);
    }
}
