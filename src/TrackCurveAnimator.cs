/*
 * Animates two independent world-bend values, one per bend plane, as the player travels forward by
 * distance rather than by time. Each BendAnimator keeps a queue of targets: the front entry is the
 * one being approached, and `start` is the state captured when that entry became the front. The
 * owner calls AddDistance with each move, which counts down `distanceRemaining` and advances the
 * queue. CalculateCurrentState interpolates from `start` toward the front target by the fraction
 * of that entry's distance already covered. When autoApply is set, Update writes both states to
 * the controller's global bend fields every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackCurveAnimator : MonoBehaviour
{
    public struct BendState
    {
        public float bend;
        public float zOffset;

        public BendState(float pBend, float pZOffset)
        {
            this.bend = pBend;
            this.zOffset = pZOffset;
        }

        public static BendState Copy(BendState pSource)
        {
            BendState result = new BendState();
            result.bend = pSource.bend;
            result.zOffset = pSource.zOffset;
            return result;
        }

        /// <summary>
        /// t is passed to Mathf.Lerp, which clamps it to 0..1, so both fields stay between the two
        /// endpoint values.
        /// </summary>
        public static BendState Lerp(BendState pStart, BendState pEnd, float t)
        {
            BendState result = new BendState();
            result.bend = Mathf.Lerp(pStart.bend, pEnd.bend, t);
            result.zOffset = Mathf.Lerp(pStart.zOffset, pEnd.zOffset, t);
            return result;
        }

        public override string ToString()
        {
            return string.Format("{{BendState bend:{0} zOffset:{1}}}", this.bend, this.zOffset);
        }
    }

    public enum BendPlane
    {
        xz,
        yz
    }

    public class TransitionData
    {
        public BendState target;
        public float distance;
    }

    public class BendAnimator
    {
        private const float kMaxDrawDistance = 120.0f;
        /// <summary>
        /// Never empty: the constructor and SetBend each leave one entry, and AddDistance only
        /// removes the front while more than one entry remains.
        /// </summary>
        private List<TransitionData> queue;

        private float distanceRemaining = 0;
        private BendState start;
        private BendState current;
        public BendAnimator()
        {
            this.queue = new List<TransitionData> { new TransitionData{ distance = 0, target = new BendState(0, 0)} };
        }
        float drawDistance = kMaxDrawDistance;

        public TransitionData PeekFront()
        {
            return queue[0];
        }

        public TransitionData PeekBackBend()
        {
            return queue[queue.Count - 1];
        }

        /// <summary>
        /// A new bend with the same sign as the last queued one, or where either is zero, ramps
        /// over 120 m. A sign change goes through the horizon. For example, a last bend of 2
        /// followed by EnqueueBend(-3) queues (0,0) over 120, then (-3,120) instantly, then (-3,0)
        /// over 120.
        /// </summary>
        public void EnqueueBend(float pBend)
        {
            if (PeekBackBend().target.bend == pBend)
            {
                return;
            }
            // The product is negative only when the signs differ.
            if(PeekBackBend().target.bend * pBend >= 0)
            {
                queue.Add(new TransitionData { distance = kMaxDrawDistance, target = new BendState(pBend, 0) });
                return;
            }
            //Add a horizon step if the zOffset is still within the draw distance.
            if (PeekBackBend().target.zOffset < (drawDistance))
            {
                queue.Add(new TransitionData { distance = kMaxDrawDistance, target = new BendState(0, 0) });
            }
            //Align to the horizon before commencing the next off-horizon bend.
            queue.Add(new TransitionData { distance = 0, target = new BendState(pBend, kMaxDrawDistance) });
            queue.Add(new TransitionData { distance = kMaxDrawDistance, target = new BendState(pBend, 0) });

        }

        public void EnqueueDelay(float pMeters)
        {
            // Keeps the last target for pMeters, which holds the current state for that distance
            // before the next queued change.
            queue.Add(new TransitionData { distance = pMeters, target = PeekBackBend().target });
        }

        public void SetBend(float pBend)
        {
            // Drops every pending transition and snaps straight to pBend with zero offset.
            queue.Clear();
            start = new BendState(pBend, 0);
            queue.Add(new TransitionData { target = start, distance = 0});
            distanceRemaining = 0;
        }

        public BendState CalculateCurrentState()
        {
            float t;
            // When the front distance is 0, t is 1, so the state snaps to the target. Example:
            // distance 120 with 30 remaining gives t = 1 - 30/120 = 0.75.
            t = (PeekFront().distance > 0) ? (1 - Mathf.Clamp01(distanceRemaining / (PeekFront().distance))) : 1;

            return BendState.Lerp(start, PeekFront().target, t);
        }

        public void AddDistance(float pMeters, float pDrawDistance)
        {
            distanceRemaining -= pMeters;
            drawDistance = pDrawDistance;

            // prevent distanceRemaining from being set too high
            if (distanceRemaining > pDrawDistance)
            {
                // Clamps only while the interpolated offset is still beyond the draw distance.
                if (CalculateCurrentState().zOffset > pDrawDistance)
                {
                    distanceRemaining = pDrawDistance;
                }
            }

            //Chase the specified target bend value.
            while(distanceRemaining <= 0)
            {
                // Any overshoot below zero is dropped rather than carried into the next entry.
                distanceRemaining = 0;
                if (queue.Count > 1)
                {
                    // Captures the reached state as the next entry's start. Zero-distance entries
                    // pass through the loop at once, so their target becomes the start.
                    start = CalculateCurrentState();
                    queue.RemoveAt(0);
                    distanceRemaining = PeekFront().distance;
                }
                else break;
            }
        }
    }

    [SerializeField]
    public bool autoApply;

    BendAnimator[] bendAnimators;

    void Awake()
    {
        // Indexed by the BendPlane value: xz is 0 and yz is 1. Awake must run before any other
        // method here, because the array is created only at this point.
        bendAnimators = new BendAnimator[2];
        bendAnimators[0] = new BendAnimator();
        bendAnimators[1] = new BendAnimator();
    }

    /// <summary>
    /// xz writes the X bend and the GLOBAL2 offset. yz writes the Y bend and the GLOBAL offset.
    /// </summary>
    public void Apply(BendState pState, BendPlane pPlane)
    {
        if(pPlane == BendPlane.xz)
        {
            HugoCurvedWorldController.get._V_CW_X_Bend_Size_GLOBAL = pState.bend;
            HugoCurvedWorldController.get._V_CW_Camera_Bend_Offset_GLOBAL2 = pState.zOffset;
        }else{
            HugoCurvedWorldController.get._V_CW_Y_Bend_Size_GLOBAL = pState.bend;
            HugoCurvedWorldController.get._V_CW_Camera_Bend_Offset_GLOBAL = pState.zOffset;
        }
    }

    /// <summary>
    /// Both planes advance by the same distance, so their queues stay in step along the track.
    /// </summary>
    public void AddDistance(float pMeterDelta, float pMaxDrawDistance)
    {
        bendAnimators[0].AddDistance(pMeterDelta, pMaxDrawDistance);
        bendAnimators[1].AddDistance(pMeterDelta, pMaxDrawDistance);
    }

    public void EnqueueBend(BendPlane pPlane, float pBend)
    {
        bendAnimators[(int)pPlane].EnqueueBend(pBend);
    }

    public void EnqueueDelay(BendPlane pPlane, float pDistance)
    {
        bendAnimators[(int)pPlane].EnqueueDelay(pDistance);
    }

    public void SetBend(BendPlane pPlane, float pBend)
    {
        bendAnimators[(int)pPlane].SetBend(pBend);
    }

    public BendState GetBendState(BendPlane pPlane)
    {
        return bendAnimators[(int)pPlane].CalculateCurrentState();
    }

    void Update()
    {
        if (autoApply)
        {
            Apply(bendAnimators[0].CalculateCurrentState(), BendPlane.xz);
            Apply(bendAnimators[1].CalculateCurrentState(), BendPlane.yz);
        }
    }
}
