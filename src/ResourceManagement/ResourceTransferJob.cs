/*
 * Defines two holder types, Promise and Reservation, each pairing an amount of a resource with a
 * ResourceStore and an owning job evaluation. Their members match: the three-argument constructor
 * makes a valid one, Invalidate marks it unusable and zeroes its amount, and each type keeps a
 * shared InvalidReservation instance that is already invalidated. The store reference is not
 * serialized, so after loading, PostLoadInitiate must set it again; Json.NET builds instances
 * through the parameterless constructor.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.ResourceManagement
{
    public class Promise
    {
        [JsonIgnore] public ResourceStore OurStore { get; private set; }

        [JsonProperty] public double Amount { get; private set; }

        [JsonProperty] public bool Valid { get; private set; }

        [JsonProperty] public IJobEvaluation Owner { get; private set; }

        public Promise(ResourceStore resourceStore, IJobEvaluation owner, double amount)
        {
            OurStore = resourceStore;
            Owner = owner;

            Amount = amount;
            Valid = true;
        }

        /// <summary>
        /// Shared sentinel with no store or owner, Valid false and Amount 0; it is built in the
        /// static constructor because Invalidate has to run after construction.
        /// </summary>
        public static readonly Promise InvalidReservation;

        static Promise()
        {
            InvalidReservation = new Promise(null, null, 0);
            InvalidReservation.Invalidate();
        }

        [JsonConstructor]
        public Promise()
        {
        }

        /// <summary>
        /// Sets the amount without checking Valid, so an invalidated instance can get a non-zero
        /// amount again.
        /// </summary>
        public void UpdateAmount(double newAmount)
        {
            Amount = newAmount;
        }

        public void Invalidate()
        {
            Valid = false;
            Amount = 0;
        }

        public void PostLoadInitiate(ResourceStore resourceStore)
        {
            OurStore = resourceStore;
        }
    }

    public class Reservation
    {
        [JsonIgnore] public ResourceStore OurStore { get; private set; }

        [JsonProperty] public double Amount { get; private set; }

        [JsonProperty] public bool Valid { get; private set; }

        [JsonProperty] public IJobEvaluation Owner { get; private set; }

        public Reservation(ResourceStore resourceStore, IJobEvaluation owner, double amount)
        {
            OurStore = resourceStore;
            Owner = owner;

            Amount = amount;
            Valid = true;
        }

        /// <summary>
        /// Same sentinel pattern as Promise.InvalidReservation, for Reservation.
        /// </summary>
        public static readonly Reservation InvalidReservation;

        static Reservation()
        {
            InvalidReservation = new Reservation(null, null, 0);
            InvalidReservation.Invalidate();
        }

        [JsonConstructor]
        public Reservation()
        {
        }

        public void UpdateAmount(double newAmount)
        {
            Amount = newAmount;
        }

        public void Invalidate()
        {
            Valid = false;
            Amount = 0;
        }

        public void PostLoadInitiate(ResourceStore resourceStore)
        {
            OurStore = resourceStore;
        }
    }
}
