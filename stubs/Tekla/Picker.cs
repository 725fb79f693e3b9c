// Stand-in for Tekla Structures' Open API: the part picker (Tekla.Structures.Model.UI) and the
// selection filter test (Tekla.Structures.Model.Operations). Tekla Structures is not on these
// machines, so the host's part plays the user: it queues the picker's answers and says which
// objects a selection filter matches.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Tekla.Structures.Model.UI
{
    public class Picker
    {
        private const int MiddleButton = 4;
        private static readonly BlockingCollection<Func<ModelObject>> answers = new BlockingCollection<Func<ModelObject>>();

        public enum PickObjectEnum { PICK_ONE_OBJECT, PICK_ONE_PART }

        /// <summary>Waits for the user's next answer, as Tekla's picker waits for a pick.</summary>
        public ModelObject PickObject(PickObjectEnum type, string prompt) => answers.Take()();

        /// <summary>The host's part: the user picks this object.</summary>
        public static void QueuePick(ModelObject picked) => answers.Add(() => picked);

        /// <summary>The host's part: the user interrupts the pick, which throws as Tekla's picker does.</summary>
        public static void QueueInterrupt() => answers.Add(() => throw new ApplicationException("User interrupt"));

        /// <summary>
        /// The host's part: the user holds the middle mouse button down (in the USER32 stand-in)
        /// until the waiting pick is aborted.
        /// </summary>
        public static void QueueMiddleButton() => answers.Add(() =>
        {
            SetAsyncKeyState(MiddleButton, true);
            try
            {
                Thread.Sleep(Timeout.Infinite);
                return null;
            }
            finally
            {
                SetAsyncKeyState(MiddleButton, false);
            }
        });

        /// <summary>The host's part: how many answers are still waiting to be taken.</summary>
        public static int QueuedAnswers => answers.Count;

        [DllImport("user32stub")]
        private static extern void SetAsyncKeyState(int vKey, bool down);
    }
}

namespace Tekla.Structures.Model.Operations
{
    public static class Operation
    {
        private static readonly Dictionary<string, HashSet<int>> filters = new Dictionary<string, HashSet<int>>();

        /// <summary>True when the selection filter of that name matches the object; an unknown filter matches none.</summary>
        public static bool ObjectMatchesToFilter(ModelObject modelObject, string filterName)
        {
            lock (filters)
            {
                return filters.TryGetValue(filterName, out HashSet<int> ids) && ids.Contains(modelObject.Identifier.ID);
            }
        }

        /// <summary>The host's part: the objects that the selection filter of that name matches.</summary>
        public static void DefineFilter(string filterName, params ModelObject[] matches)
        {
            lock (filters)
            {
                filters[filterName] = new HashSet<int>(Array.ConvertAll(matches, m => m.Identifier.ID));
            }
        }
    }
}
