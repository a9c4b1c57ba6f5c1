/*
 * Contract for queuing a task string with callbacks and getting a string back asynchronously.
 */
using System.Threading.Tasks;
using TelviVio.Domain;

namespace CloudStairsEndPointCore.Infrastructure
{
    internal interface IBusinessTaskRunService
    {
        Task<string> Queue(string task, TaskRunCallbacks callbacks);
    }
}
