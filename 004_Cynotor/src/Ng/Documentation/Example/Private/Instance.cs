/*
 * Shows how an Example implementation pairs with a TimersV2 timer. Start creates an
 * ExampleInstance, starts a timer with it as the ITimers callback, and returns the instance as the
 * system reference. Cancel uses that reference to stop the timer. On expiry, the instance reports
 * Success or Failed to the stored IExample, depending on whether the current second is even.
 */
using System;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Documentation.Example.Private
{
    class ExampleImplementation : Example
    {
        void Example.Start(IExample interFace, object clientReference, out object systemReference, string optionalData1, int optionalData2)
        {
            using (CLogTrace.FunctionEntry())
            {
                // Create instance
                ExampleInstance instance = new ExampleInstance();

                // Register for timeout
                cynotor.ng.timersv2.Start(2 * 1000, instance, clientReference, out instance._SystemReferenceTimer);

                // Keep interface
                instance._Interface = interFace;

                // Set instance as the system-reference
                systemReference = instance;
            }
        }

        void Example.Cancel(object systemReference)
        {
            // systemReference must be the object returned by Start; anything else leaves instance
            // null.
            ExampleInstance instance = systemReference as ExampleInstance;
            cynotor.ng.timersv2.Cancel(instance._SystemReferenceTimer);
            instance._SystemReferenceTimer = null;
        }
    }

    class ExampleInstance : ITimers
    {
        internal object _SystemReferenceTimer;
        internal IExample _Interface;

        void ITimers.Expired(object systemReference, object clientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
                // Cleared first, because an expired timer no longer needs cancelling.
                _SystemReferenceTimer = null;
                // An expiry at second 14 reports Success; one at second 15 reports Failed.
                if (DateTime.Now.Second % 2 == 0)
                {
                    _Interface.Success(this, clientReference);
                }
                else
                {
                    _Interface.Failed(this, clientReference, "Failed because seconds are odd");
                }
            }
        }
    }
}
