/*
 * Tracks, per async flow, which bundle product ids need recalculation and which are being written
 * back, sharing one context instance through an AsyncLocal slot. A bulk operation calls
 * EnterDeferral, adds ids with AddAffected while IsDeferring is true, then calls LeaveDeferral
 * with the isOuter value it got back. Only the outermost leave returns the collected ids.
 * BeginWrite and EndWrite bracket a save so that IsWriting reports it.
 */
using System.Collections.Generic;
using System.Threading;

namespace MelveVo.Plugin.Misc.ProductBundles.Services
{
    /// <summary>
    /// Async-scoped collector of bundle products that need recalculation.
    /// Lets a bulk operation defer per-item recalcs and run them once afterwards.
    /// Outside such a scope, per-event recalculation still happens.
    /// </summary>
    public sealed class BundleRecalculationContext
    {
        /// <summary>
        /// AsyncLocal keeps the context with the current async flow, so calls made after it is set,
        /// including awaited ones, see the same instance.
        /// </summary>
        private static readonly AsyncLocal<BundleRecalculationContext> Ambient = new();

        /// <summary>
        /// Sets drop duplicates, so a product touched many times is returned once.
        /// </summary>
        private readonly HashSet<int> _affected = new();
        private readonly HashSet<int> _writingProductIds = new();
        private int _deferralDepth;

        public static BundleRecalculationContext Current => Ambient.Value;

        public bool IsDeferring => _deferralDepth > 0;

        /// <summary>True while a bundle recalculation write-back is running for the given product id.</summary>
        public bool IsWriting(int productId) => _writingProductIds.Contains(productId);

        public void AddAffected(int productId) => _affected.Add(productId);

        /// <summary>
        /// Enters a deferral scope. The outermost call (isOuter = true) is responsible for leaving it.
        /// Returns the ambient context for that scope.
        /// </summary>
        public static BundleRecalculationContext EnterDeferral(out bool isOuter)
        {
            var context = Ambient.Value;
            if (context == null)
            {
                context = new BundleRecalculationContext();
                Ambient.Value = context;
            }

            // For example, the first call sees depth 0, gets isOuter true and raises the depth to
            // 1; a nested call gets false and raises it to 2.
            isOuter = context._deferralDepth == 0;
            context._deferralDepth++;
            return context;
        }

        /// <summary>
        /// Leaves a deferral scope. Only the outermost level (isOuter = true) returns and clears
        /// the deduplicated affected set for the caller to reprocess.
        /// </summary>
        public ICollection<int> LeaveDeferral(bool isOuter)
        {
            _deferralDepth--;

            if (!isOuter)
                return System.Array.Empty<int>();

            // The ids are copied before clearing so the returned list is not emptied. The context
            // stays ambient with depth back at zero.
            var result = new List<int>(_affected);
            _affected.Clear();
            return result;
        }

        /// <summary>
        /// Marks a write-back around a recalculation so the resulting
        /// change event isn't recursively treated as a fresh trigger.
        /// </summary>
        public static bool BeginWrite(int productId)
        {
            // created tells EndWrite whether this call made the context. Only then is the slot
            // reset, so a context opened by an enclosing deferral stays in place.
            var created = Ambient.Value == null;
            if (created)
                Ambient.Value = new BundleRecalculationContext();

            Ambient.Value._writingProductIds.Add(productId);
            return created;
        }

        public static void EndWrite(int productId, bool created)
        {
            var context = Ambient.Value;
            if (context == null)
                return;

            context._writingProductIds.Remove(productId);

            if (created)
                Ambient.Value = null;
        }

        public static void Clear()
        {
            Ambient.Value = null;
        }
    }
}
