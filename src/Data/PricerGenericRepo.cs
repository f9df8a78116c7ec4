/*
 * A generic repository that passes each call for one resource type T to a PricerWebData instance.
 * It adds argument checks and turns web results into return values or exceptions. Get, GetAll,
 * AddUpdate and plain Delete map straight onto webData. Delete with deleteLinks first clears the
 * object's links through DeleteSubLinks and only then deletes the object. Flash turns an HTTP
 * status into a bool or an exception, and GetResult reads a job result by its positive numeric id.
 */
using System;
using System.Collections.Generic;
using LanvaTix.Models;
using System.Threading.Tasks;
using System.Resources;
using System.Runtime.CompilerServices;
using LanvaTix.Models.Pricer;
using Plugin.SimpleAudioPlayer;
using static System.Net.WebRequestMethods;
using System.Net;
using System.Net.Http;

namespace LanvaTix.Data
{
    public class PricerGenericRepo<T> : IPricerRepo<T>
    {

        PricerWebData webData;

        public PricerGenericRepo(PricerWebData webData)
        {
            // A null webData is rejected here, so every later member can use it without checking.
            this.webData = webData ?? throw new ArgumentNullException(nameof(webData));
        }

        /// <summary>
        /// Read live from webData on each access and not captured per call. If several repositories
        /// share one PricerWebData, this shows the latest call made by any of them.
        /// </summary>
        public HttpResponseMessage LastResponse
        {
            get
            {
                return webData.LastResponse;
            }
        }

        public async Task<T> Get(string id,string projection)
        {
            var data = await webData.GetObject<T>(id, projection);
            // Whatever webData returns, null included, is passed through; the ! only satisfies the
            // nullable type.
            return data!;
        }
        public async Task<T> Get(string id)
        {
            try
            {
                var data = await webData.GetObject<T>(id, projection: "");
                return data!;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception. The original exception's full
                // text, stack trace included, is carried only inside the message.
                throw new Exception("Webdata error:" + ex.ToString());
            }
        }


        public async Task<IList<T>> GetAll(string projection = "S", int start = 0, int limit = 0)
        {
            return await webData.GetObjects<T>(projection, start, limit);
        }

        public async Task<int> AddUpdate(T addObject, string id)
        {
            if (addObject == null)
            {
                throw new ArgumentException($"'{nameof(addObject)}' cannot be null.", nameof(id));
            }
            // The int from webData is used by PricerManager as a job/result id: a value above 0
            // means the request was accepted, and that id is what gets polled for completion.
            return await webData.AddUpdateObject(addObject, id, addEndPoint: "");
        }

        public async Task<int> Delete(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException($"'{nameof(id)}' cannot be null or empty.", nameof(id));
            }
            return await webData.DeleteObject<T>(id);

        }

        public async Task<int> Delete(string id, bool deleteLinks)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException($"'{nameof(id)}' cannot be null or empty.", nameof(id));
            }
            // Links are removed before the object itself. DeleteSubLinks throws when it deletes 0
            // links, so for an object with no links this overload throws and never reaches
            // Delete(id).
            if (deleteLinks == true)
            {
                _ = await DeleteSubLinks(id);
            }
            return await Delete(id);
        }


        /// <summary>
        /// Removes all links but doesn't delete the item or label.
        /// </summary>
        /// <param name="id">ItemId in an Item or label barcode in a Label</param>
        /// <returns>number of records deleted. Throws exception if > 0 is not returned.</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="Exception"></exception>
        public async Task<int> DeleteSubLinks(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException($"'{nameof(id)}' cannot be null or empty.", nameof(id));
            }
            var retVal = 0;
            // Deletes the Link sub-resources of T under this id. A count of 0 or less is treated
            // as failure and turned into an exception.
            if ((retVal = await webData.DeleteObject<T, Link>(id)) <= 0)
            {
                throw new Exception($"Unable to delete links for id {id}");
            }
            return retVal;

        }

        public async Task<bool> Flash(string id, FlashParams flashParams)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException($"'{nameof(id)}' cannot be null or empty.", nameof(id));
            }
            var res = await webData.Flash<T>(id, flashParams);
            // Only 200 OK gives true. 404 and 400 throw with fixed messages, and any other status,
            // such as 500, gives false.
            switch (res)
            {
                case System.Net.HttpStatusCode.OK:
                    return true;
                case System.Net.HttpStatusCode.NotFound:
                    throw new Exception("Label Not Found");
                case System.Net.HttpStatusCode.BadRequest:
                    throw new Exception("Duration cannot exceed 30 minutes");
                default:
                    return false;
            }
        }

        public async Task<U> GetResult<U>(int requestId, string endPoint = "")
        {
            // Ids of 0 or less are rejected before any web call. The id is sent to webData as a
            // string.
            if (requestId <= 0)
            {
                throw new Exception("RequestId must be greater than 0");
            }
            return await webData.GetResult<U>(requestId.ToString(), endPoint);
        }
    }
}
