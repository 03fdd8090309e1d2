/*
 * Tests the UI engine's event order on a fresh engine, which replaces the process-wide singleton
 * through reflection for each test and is swapped back in Dispose. Recorder logs every event it
 * receives as "id:code" and passes it to an optional OnEvent handler. The tests trace three paths.
 * StartExec sends COMP_INIT then COMP_ENTER. Update delivers the queued events and then
 * COMP_UPDATE, with Invoke entering a child and Exit returning to the parent with COMP_REENTER.
 * Priority events are delivered before ordinary ones, and misuse throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Jalbevio.Development.UIEngine;
using Xunit;

namespace Jalbevio.Tests
{
    public class UIEngineTests : IDisposable
    {
        // The engine is a process-wide singleton that the terminal session's screens also run on:
        // each test runs on an engine of its own, and the session's comes back afterwards.
        static readonly FieldInfo Instance = typeof(UIEngine).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Captured when the test object is built, before the constructor replaces the engine.
        /// </summary>
        readonly object _sessionEngine = Instance.GetValue(null);

        public UIEngineTests()
        {
            // The true argument lets Activator use the engine's non-public constructor.
            Instance.SetValue(null, Activator.CreateInstance(typeof(UIEngine), true));
        }

        public void Dispose()
        {
            // Puts the session's engine back, so TerminalSession's screens keep working after this
            // test.
            Instance.SetValue(null, _sessionEngine);
        }

        class Recorder : UIComponent
        {
            public readonly List<string> Log;
            public Func<UIEvent, bool> OnEvent;

            /// <summary>
            /// Constructing a component makes it findable by id through StartExec on the current
            /// engine, and a second component with the same id throws.
            /// </summary>
            public Recorder(string id, List<string> log) : base(id) { Log = log; }

            public override bool EventHandler(UIEvent uiEvent)
            {
                Log.Add(Id + ":" + uiEvent.EventCode);
                // Without a handler, the event counts as not handled.
                return OnEvent != null && OnEvent(uiEvent);
            }
        }

        /// <summary>
        /// "N" formats the Guid as 32 hex digits, so every component gets a fresh id that cannot
        /// clash with a registered one.
        /// </summary>
        static string NewId(string name) { return name + Guid.NewGuid().ToString("N"); }

        [Fact]
        public void CallExitAndQueuedEventsReachTheActiveComponentInOrder()
        {
            var log = new List<string>();
            var uie = UIEngine.Instance;
            var root = new Recorder(NewId("root"), log);
            var child = new Recorder(NewId("child"), log);
            object reentered = null;
            root.OnEvent = e =>
            {
                if (e.EventCode == UIEventCode.BT_SETUP) child.Invoke();
                if (e.EventCode == UIEventCode.COMP_REENTER) reentered = e.EventReference;
                return true;
            };
            child.OnEvent = e =>
            {
                if (e.EventCode == UIEventCode.BT_CLOSE) uie.Exit();
                return true;
            };

            uie.StartExec(root.Id);
            Assert.Equal(new[] { root.Id + ":COMP_INIT", root.Id + ":COMP_ENTER" }, log);
            log.Clear();

            uie.QueueEvent(UIEventCode.BT_SETUP, null);
            uie.Update(100);
            // The child enters during the same Update, and the COMP_UPDATE that ends the Update
            // goes to the child, which is now active.
            Assert.Equal(new[] { root.Id + ":BT_SETUP", child.Id + ":COMP_INIT",
                                 child.Id + ":COMP_ENTER", child.Id + ":COMP_UPDATE" }, log);
            Assert.Equal(child.Id, uie.GetActiveComponentId());
            log.Clear();

            uie.QueueEvent(UIEventCode.BT_CLOSE, null);
            uie.QueueEvent(UIEventCode.BT_HELP, null);
            // BT_HELP, queued after BT_CLOSE, reaches the root, because the child has already
            // exited and the root re-entered first.
            uie.Update(50);
            Assert.Equal(new[] { child.Id + ":BT_CLOSE", child.Id + ":COMP_EXIT",
                                 root.Id + ":COMP_REENTER", root.Id + ":BT_HELP",
                                 root.Id + ":COMP_UPDATE" }, log);
            // COMP_REENTER carries the component that just exited as its EventReference.
            Assert.Same(child, reentered);
            Assert.Equal(root.Id, uie.GetActiveComponentId());
        }

        [Fact]
        public void TimerUpdateCarriesTheIntervalAndPriorityEventsGoFirst()
        {
            var log = new List<string>();
            var uie = UIEngine.Instance;
            var root = new Recorder(NewId("timer"), log);
            var refs = new List<object>();
            root.OnEvent = e => { refs.Add(e.EventReference); return true; };
            uie.StartExec(root.Id);
            log.Clear(); refs.Clear();

            uie.QueueEvent(UIEventCode.BT_HELP, "a");
            uie.QueuePriorityEvent(UIEventCode.BT_SETUP, "b");
            uie.Update(250);
            Assert.Equal(new[] { root.Id + ":BT_SETUP", root.Id + ":BT_HELP", root.Id + ":COMP_UPDATE" }, log);
            // The priority event "b" comes before "a", and COMP_UPDATE carries the interval passed
            // to Update, here 250.
            Assert.Equal(new object[] { "b", "a", 250 }, refs);
        }

        [Fact]
        public void ExitFromTheRootAndUnknownComponentsThrow()
        {
            var uie = UIEngine.Instance;
            var root = new Recorder(NewId("lone"), new List<string>());
            root.OnEvent = e => { if (e.EventCode == UIEventCode.BT_CLOSE) uie.Exit(); return true; };
            uie.StartExec(root.Id);
            uie.QueueEvent(UIEventCode.BT_CLOSE, null);
            // Exit from the only component throws during Update. Throws<Exception> demands exactly
            // the Exception type.
            Assert.Throws<Exception>(() => uie.Update(10));
            Assert.Throws<Exception>(() => uie.StartExec("no such component"));
            Assert.Throws<Exception>(() => new Recorder(root.Id, new List<string>()));
        }
    }
}
