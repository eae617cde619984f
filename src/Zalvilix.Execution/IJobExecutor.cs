/*
 * Defines an executor bound to one command type that processes a single input path of a plan.
 */
using System.Threading;
using System.Threading.Tasks;
using Zalvilix.Core;

namespace Zalvilix.Execution;

public interface IJobExecutor
{
    CommandType CommandType { get; }
    Task<JobItemResult> ExecuteAsync(JobPlan plan, string inputPath, CancellationToken cancellationToken);
}
