/*
 * Matches workers to jobs using the two stores. RunAssignment makes one pass and returns an int,
 * and RunManyTimes takes a repeat count.
 */
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.Workers;

namespace SeltaVel.StrategicAi.Assignments
{
    public interface IAssignment
    {
        void RunManyTimes(WorkerStore workerStore, JobStore jobStore, int times);
        int RunAssignment(WorkerStore workerStore, JobStore jobStore);
    }
}
