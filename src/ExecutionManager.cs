/*
 * Runs one AI iteration at a time on a background task and holds the saved AI state: the world,
 * all workers, builders and teams. StartExecuting starts Run as a task. Run refreshes data, works
 * out the time step, clears the shared AiExecutionReturn and passes each AI-controlled team
 * through a fixed series of phases, timing each phase into the profiling counters. The caller
 * checks IsFinished or calls Complete before reading the result with TryGetExecutionReturn, and
 * GenerateMoveOrders adds movement orders into that same return object. After loading,
 * PostLoadInitiate relinks the world, teams and builders and checks that team worker lists match
 * the global worker store; PreSave stamps the game version for the next load.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Diagnostics;
using Newtonsoft.Json;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.Core.Constants;
using SeltaVel.StrategicAi.Profiling;
using UnityEngine;

namespace SeltaVel.StrategicAi
{
    /// <summary>
    ///     Everything in a stategic ai besiege game
    /// </summary>
    public class ExecutionManagerVersionOnly 
    {
        //Using this instead of ModdableSaveFile, because I would have to make ModdableSaveFile public
        [JsonProperty] public Version SavedVersion = new Version(0, 0, 0, 0);
    }

    public class ExecutionManager : ExecutionManagerVersionOnly, IDisposable
    {
        [JsonProperty] private World _world;
        [JsonIgnore] private Task<AiExecutionReturn> _task;

        /// <summary>
        /// Set by the constructor and again at the start of Run; IterationCounter dereferences it
        /// with no null check, unlike CurrentTime, which falls back to 0 when there is no instance
        /// or no world.
        /// </summary>
        public static ExecutionManager RunningInstance; // import for static methods, which we should use rarely
        public static long IterationCounter
        {
            get => RunningInstance._iterationCounter;
            set => RunningInstance._iterationCounter = value;
        }
        [JsonIgnore]
        public static float CurrentTime => RunningInstance?._world?.Time ?? 0;

        /// <summary>
        /// Also true when no task was ever started, or after TryGetExecutionReturn has dropped a
        /// faulted task; a faulted task counts as completed.
        /// </summary>
        [JsonIgnore]
        public bool IsFinished => _task == null || _task.IsCompleted;

        //JSON STORES
        [JsonProperty(IsReference = false)] public AllWorkerStore AllWorkers = new AllWorkerStore();
        [JsonProperty(IsReference = false)] public AllBuildersStore AllBuilders = new AllBuildersStore();
        [JsonProperty(IsReference = false)] public TeamStore Teams = new TeamStore();
        /// <summary>
        /// Not saved; Run clears its outdated cache each iteration before the teams use it.
        /// </summary>
        [JsonIgnore]
        public CombatSimulation CombatSimulation { get; } = new CombatSimulation();

        /// <summary>
        /// This is not currently saved because I don't know precisely how it works, and what would happen if you had it saved
        /// allow it to save and load a value of 0 and the mod-developer would then have to know the the reset value was 0 because
        /// it's not what he/she put in.
        /// Maybe this should get changed in the future.
        /// </summary>
        [JsonIgnore]
        public float DifficultySetting { get; set; } = 0;
        //saveable
        [JsonProperty] 
        private long _iterationCounter = 0;

        /// <summary>
        ///     Transient profiling info
        /// </summary>
        [JsonIgnore] public AllJobAssessmentProfiling JobProfiling = AllJobAssessmentProfiling.Instance;

        #region execution manager profiling
        /// <summary>
        ///     Timers and Caches Start/Finish Locations
        /// </summary>
        [JsonProperty] public long UpdateMovementModuleTime = 0;
        /// <summary>
        /// Each phase timer is a sum of Stopwatch milliseconds over all AI-controlled teams in one
        /// iteration; ClearProfiling zeroes them at the start of every Run, including
        /// GenerateMoveOrdersTime, which only GenerateMoveOrders adds to.
        /// </summary>
        [JsonProperty] public long ProcessNewlyBuildWorkers = 0;
        [JsonProperty] public long UpdateAndCreateJobsTime = 0;
        [JsonProperty] public long AssignWorkersTime = 0;
        [JsonProperty] public long ProcessSubscribersChangesTime = 0;
        [JsonProperty] public long RubJobUpdatesTime = 0;
        [JsonProperty] public long DoBuildingTime = 0;
        [JsonProperty] public long GenerateMoveOrdersTime = 0;
        [JsonProperty] public long PathfindingIterateTicks = 0;
        [JsonProperty] public long PathfindingIterateTime = 0;
        [JsonProperty] public long PathfindingFinishTime = 0;
        [JsonProperty] public long PathfindingIterations = 0;
        #endregion

        // private
        [JsonIgnore]
        private float? _previousWorldTime = null;
        /// <summary>
        /// One stopwatch is restarted before and stopped after every timed phase; Run and
        /// GenerateMoveOrders share it, so running them at the same time would mix their timings.
        /// </summary>
        private readonly Stopwatch _sw = new Stopwatch();
        /// <summary>
        /// One return object reused for every iteration; Run clears and refills it, so any
        /// reference handed out earlier shows the latest run.
        /// </summary>
        private AiExecutionReturn _executionReturn = new AiExecutionReturn();

        /// <summary>
        /// Constructing a manager makes it RunningInstance, replacing any earlier one.
        /// </summary>
        public ExecutionManager()
        {
            RunningInstance = this;
        }

        /// <summary>
        /// Throws while a previous task is still running; otherwise it disposes the finished task
        /// and starts Run as a new one.
        /// </summary>
        public void StartExecuting()
        {
            if (!IsFinished)
                throw new InvalidOperationException("Tried starting AI execution while it was still running");

            _task?.Dispose();
            _task = new Task<AiExecutionReturn>(Run);
            _task.Start();
        }

        /// <summary>
        /// The out value is set to the shared return object before anything else. If the task
        /// faulted, the task is dropped, the out value becomes null and the AggregateException text
        /// is wrapped in a new Exception that is returned, not thrown. A normal completion, or no
        /// task at all, returns null. A task still running makes this throw.
        /// </summary>
        public Exception TryGetExecutionReturn(out AiExecutionReturn executionReturn)
        {
            executionReturn = _executionReturn;
            if (IsFinished)
            {
                if (_task?.Exception != null)
                {
                    var exception = _task.Exception;
                    _task = null;
                    executionReturn = null;
                    return new Exception(exception.ToString());
                }
                else
                    return null;
            }
            else
                throw new InvalidOperationException("Tried getting the AI result before the AI was done executing");
        }

        public AiExecutionReturn GetExecutionReturn()
        {
            return _executionReturn;
        }

        /// <summary>
        /// Blocks until the running task ends; Task.Wait rethrows a fault as an AggregateException.
        /// </summary>
        public void Complete()
        {
            _task?.Wait();
        }

        private void ClearProfiling()
        {
            UpdateMovementModuleTime = 0;
            ProcessNewlyBuildWorkers = 0;
            UpdateAndCreateJobsTime = 0;
            AssignWorkersTime = 0;
            ProcessSubscribersChangesTime = 0;
            RubJobUpdatesTime = 0;
            DoBuildingTime = 0;
            GenerateMoveOrdersTime = 0;
            PathfindingIterateTime = 0;
            PathfindingIterateTicks = 0;
            PathfindingFinishTime = 0;
            PathfindingIterations = 0;
        }

        public AiExecutionReturn Run()
        {
            //We updated the static 'running instance' reference when we started the new thread
            RunningInstance = this;

            // Workers and team data are refreshed before the time step is computed and the return
            // object is cleared.
            UpdateData();

            CombatSimulation.ClearOutdatedCache();

            float timeBetweenIterations;
            if (_previousWorldTime != null)
            {
                // The step is the world time elapsed since the last run, never below 10: from 100
                // to 103 gives 10, from 100 to 130 gives 30. The first run after construction or
                // load uses 20, because _previousWorldTime is not saved.
                timeBetweenIterations = Mathf.Max(10, _world.Time - _previousWorldTime.Value);
            }
            else
            {
                timeBetweenIterations = 20;
            }

            _previousWorldTime = _world.Time;
            _executionReturn.Clear(timeBetweenIterations);
            ClearProfiling();

            // Teams not under AI control are skipped entirely. Each remaining team runs the phases
            // in this order, and each phase sees the return object as the phases before it left
            // it.
            foreach (var team in Teams.Teams)
            {
                if (!team.UnderAiControl)
                    continue;

                _executionReturn.WorkerDescriptions.RemoveExpiredDescriptions(team.Workers);

                _sw.Restart();
                team.UpdateMovementModules(_executionReturn);
                _sw.Stop();
                UpdateMovementModuleTime += _sw.ElapsedMilliseconds;

                _sw.Restart();
                team.ProcessNewlyBuildWorkers(_executionReturn);
                _sw.Stop();
                ProcessNewlyBuildWorkers += _sw.ElapsedMilliseconds;

                _sw.Restart();
                team.UpdateAndCreateJobs(_world, CombatSimulation, _executionReturn);
                _sw.Stop();
                UpdateAndCreateJobsTime += _sw.ElapsedMilliseconds;

                _sw.Restart();
                // The early and late job updates both add into RubJobUpdatesTime.
                team.RunEarlyJobUpdates(_executionReturn);
                _sw.Stop();
                RubJobUpdatesTime += _sw.ElapsedMilliseconds;

                _sw.Restart();
                // Worker assignment runs between the early and late job updates and takes no
                // return object.
                team.AssignWorkers();
                _sw.Stop();
                AssignWorkersTime += _sw.ElapsedMilliseconds;

                _sw.Restart();
                team.ProcessSubscribersChanges(_executionReturn);
                _sw.Stop();
                ProcessSubscribersChangesTime += _sw.ElapsedMilliseconds;

                _sw.Restart();
                team.RunLateJobUpdates(_executionReturn);
                _sw.Stop();
                RubJobUpdatesTime += _sw.ElapsedMilliseconds;

                _sw.Restart();
                team.DoBuilding(_executionReturn);
                _sw.Stop();
                DoBuildingTime += _sw.ElapsedMilliseconds;
            }

            // Hands over the text gathered by AddDebugText since the last run and empties the
            // shared buffer.
            _executionReturn.DebugString = _debugString;
            _debugString = "";

            // Goes through the static property, so it increments the counter of RunningInstance,
            // which this Run set to itself at its start.
            IterationCounter++;
            return _executionReturn;
        }

        /// <summary>
        /// Appends each AI team's movement orders to the same return object Run filled; Run clears
        /// that object first, so orders added before a Run are lost.
        /// </summary>
        public void GenerateMoveOrders()
        {
            foreach (var team in Teams.Teams)
            {
                if(!team.UnderAiControl)
                    continue;

                _sw.Restart();
                team.GenerateMovementOrders(_executionReturn);
                _sw.Stop();
                GenerateMoveOrdersTime += _sw.ElapsedMilliseconds;
            }
        }

        /// <summary>
        /// Workers are handed to the world first, then every team updates with this manager and the
        /// return object.
        /// </summary>
        public void UpdateData()
        {
            _world.UpdateWorkers(AllWorkers.Workers);
            Teams.UpdateData(this, _executionReturn);
        }

        public void SetWorld(World world)
        {
            _world = world;
        }

        /// <summary>
        /// Appends one line to a static buffer that all instances share; Run moves it into
        /// DebugString.
        /// </summary>
        public static void AddDebugText(string str)
        {
            _debugString += str + Environment.NewLine;
        }

        public void Dispose()
        {
            _task?.Dispose();
        }

        /// <summary>
        /// Compares the saved version with the running one, trims the world tiles, then either
        /// builds a new World or relinks the loaded one. Teams are initialised next, workers are
        /// pushed into the world and checked against the teams, and the tiles get team references.
        /// Builders come last because they attach to the teams' BuilderUnits and Inventory.
        /// </summary>
        public void PostLoadInitiate(WorldTiles worldTiles, Version gameVersion)
        {
            IVersionChangeInspector<Version> inspector = new VersionChangeInspector<Version>(SavedVersion, gameVersion);

            worldTiles.WipAnythingWeDontWant();

            if (_world == null)
                _world = new World(worldTiles);
            else
                _world.PostLoadInitiate(worldTiles, inspector);

            Teams.PostLoadInitiate(_world, this, inspector);
            _world.UpdateWorkers(AllWorkers.Workers);
            CheckWorkersMatch(Teams,AllWorkers);

            worldTiles.SetNewReferences(Teams.Teams);

            AllBuilders.PostLoadInitiate(Teams, inspector);
        }

        /// <summary>
        /// Every team worker must be in the global store, and the total across teams must equal the
        /// global count: a global count of 5 with teams of 2 and 2 gives 4 and throws.
        /// </summary>
        private void CheckWorkersMatch(TeamStore teams, AllWorkerStore allWorkers)
        {
            var count = 0;
            foreach (var team in teams.Teams)
            foreach (var worker in team.Workers)
            {
                if (!allWorkers.Workers.Contains(worker))
                    throw new SystemException("There is a worker in a team that's not in the list of all workers");

                count++;
            }

            if (count != allWorkers.Count)
                throw new SystemException("There is a worker in the list of all workers that is not in a team");
        }

        public World GetWorld()
        {
            return _world;
        }

        public void FinalPostLoad()
        {
            Teams.FinalPostLoad();
        }

        /// <summary>
        /// Stamps the running game version so the next PostLoadInitiate can compare it against the
        /// version that loads the save.
        /// </summary>
        public void PreSave()
        {
            SavedVersion = Get.Game.GetAsVersionObject();
        }

        /// <summary>
        /// Static, so debug text is shared by every manager and is not saved.
        /// </summary>
        private static string _debugString = "";
    }
}
