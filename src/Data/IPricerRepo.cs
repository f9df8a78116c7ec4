/*
 * Declares asynchronous operations over resources of type T addressed by a string id. The
 * add/update and delete calls yield an int and Flash a bool, while GetResult<U> reads a result of
 * another type by an int request id and an optional endpoint.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LanvaTix.Models.Pricer;

namespace LanvaTix.Data
{
    /// <summary>
    /// Repository over one resource type of the label web service.
    /// </summary>
    public interface IPricerRepo<T>
    {
        HttpResponseMessage LastResponse { get; }
        Task<T> Get(string id, string projection);
        Task<T> Get(string id);
        Task<IList<T>> GetAll(string projection = "S", int start = 0, int limit = 0);
        Task<int> AddUpdate(T addObject, string id);
        Task<int> Delete(string id);
        Task<int> Delete(string id, bool deleteLinks);
        Task<int> DeleteSubLinks(string id);
        Task<bool> Flash(string id, FlashParams flashParams);
        Task<U> GetResult<U>(int requestId, string endPoint = "");
    }
}
