/*
 * Recognises a double click on a node with a small state machine fed by the mouse handlers. The
 * sequence is a press and release on a node, then a second press and release on the same node, all
 * within Settings.DoubleClickLengthInMilliseconds of the first press. The state, the first press
 * time and the node index are shared static fields, and IsDoubleClickSuccessful reports the result
 * after the second MouseUpOnNode. A press or release on empty canvas, or on a different node
 * partway through, resets everything.
 */
using System;

namespace Paper
{
    static class DoubleClickCatcher
    {
        enum DoubleClickStatusType
        {
            Undefined,
            MouseDownOnNodeFirst, MouseUpOnNodeFirst,
            MouseDownOnNodeSecond, MouseUpOnNodeSecond,
            DoubleClickSuccessful
        }

        static DoubleClickStatusType status = DoubleClickStatusType.Undefined;
        static DateTime firstMouseDownEvent;
        static int lastNodeIndex = -1;

        public static void MouseDownOnNode(int nodeIndex)
        {
            // In Undefined, lastNodeIndex holds -1 (its initial value, restored by NullStatus), so
            // any press on a node starts a first click.
            if (status == DoubleClickStatusType.Undefined)
            {
                if (nodeIndex != lastNodeIndex)
                {
                    MakeFirstClick(nodeIndex);
                }
                return;
            }

            // A press while MouseDownOnNodeFirst is still pending matches no branch and is
            // ignored.
            if (status == DoubleClickStatusType.MouseUpOnNodeFirst)
            {
                if (nodeIndex == lastNodeIndex)
                {
                    // The timer runs from the first press, not the first release. With a 500 ms
                    // limit, a second press at 600 ms starts a new first click instead.
                    TimeSpan interval = DateTime.Now.Subtract(firstMouseDownEvent);
                    if (interval.TotalMilliseconds > Settings.DoubleClickLengthInMilliseconds)
                    {
                        MakeFirstClick(nodeIndex);
                        return;
                    }
                    status = DoubleClickStatusType.MouseDownOnNodeSecond;
                    return;
                }
                else
                {
                    NullStatus();
                    return;
                }
            }

            // After a finished sequence, successful or not, the next press begins a new one, which
            // also makes IsDoubleClickSuccessful false.
            if (status == DoubleClickStatusType.MouseUpOnNodeSecond || status == DoubleClickStatusType.DoubleClickSuccessful)
            {
                MakeFirstClick(nodeIndex);
            }
        }

        public static void MouseUpOnNode(int nodeIndex)
        {
            // Releases in Undefined or MouseUpOnNodeFirst match no branch and are ignored.
            if (status == DoubleClickStatusType.MouseDownOnNodeFirst)
            {
                if (nodeIndex == lastNodeIndex)
                {
                    status = DoubleClickStatusType.MouseUpOnNodeFirst;
                    return;
                }
                else
                {
                    NullStatus();
                    return;
                }
            }

            if (status == DoubleClickStatusType.MouseDownOnNodeSecond)
            {
                if (nodeIndex == lastNodeIndex)
                {
                    status = DoubleClickStatusType.MouseUpOnNodeSecond;

                    // Example with a 500 ms limit: presses at 0 and 300 ms and a release at 450 ms
                    // succeed. A release at 600 ms leaves MouseUpOnNodeSecond, which is not
                    // success.
                    TimeSpan interval = DateTime.Now.Subtract(firstMouseDownEvent);
                    if (interval.TotalMilliseconds <= Settings.DoubleClickLengthInMilliseconds)
                    {
                        status = DoubleClickStatusType.DoubleClickSuccessful;
                    }
                    return;
                }
                else
                {
                    NullStatus();
                    return;
                }
            }
        }

        public static bool IsDoubleClickSuccessful
        {
            get
            {
                return status == DoubleClickStatusType.DoubleClickSuccessful;
            }
        }

        static void NullStatus()
        {
            status = DoubleClickStatusType.Undefined;
            lastNodeIndex = -1;
        }

        static void MakeFirstClick(int nodeIndex)
        {
            status = DoubleClickStatusType.MouseDownOnNodeFirst;
            firstMouseDownEvent = DateTime.Now;
            lastNodeIndex = nodeIndex;
        }

        public static void MouseDownOnEmpty()
        {
            NullStatus();
        }

        public static void MouseUpOnEmpty()
        {
            NullStatus();
        }
    }
}
