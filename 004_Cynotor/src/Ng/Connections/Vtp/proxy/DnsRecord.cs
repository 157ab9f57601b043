/*
 * Round-robins over a fixed set of endpoints for one name and stores the next position through
 * ISettings, so the rotation resumes where it stopped. setEndPoints must run before getEndPoint:
 * it takes the endpoints and restores the saved position. Each getEndPoint call then returns the
 * current endpoint, advances with wrap-around and stores the new position.
 */
using System;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy
{

    public class DnsRecord
    {
        private string KEY_POSITION;

        private EndPoint[] endPoints = null;
        private int index = 0;
        public string Name { get; private set; }

        private ISettings iSetting;

        public DnsRecord(string name, ISettings iSetting)
        {
            Name             = name;
            this.iSetting    = iSetting;
            this.KEY_POSITION  = "VTP_EndPointPos_" + name;
        }

        public void setEndPoints(EndPoint[] endPoints)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                if (this.endPoints == null) //only accept the endpoints once
                {
                    this.endPoints = endPoints;
                    // The stored position is clamped into 0..Length-1; with 3 endpoints a saved 7
                    // becomes 2 and a saved -4 becomes 0.
                    this.index = Math.Min(Math.Max(0, this.iSetting.GetPosition()), endPoints.Length - 1);
                }
            }
        }

        public EndPoint getEndPoint()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                EndPoint ep = this.endPoints[this.index++];

                // With 3 endpoints at index 2, the call returns endPoints[2], index becomes 3 and
                // wraps to 0, and 0 is persisted.
                if (this.index >= this.endPoints.Length) this.index = 0;
                this.iSetting.SetPosition(this.index);
                return ep;
            }

        }

        public class EndPoint
        {
            public int Address { get; private set; }
            public int Port { get; private set; }

            public EndPoint(int address, int port)
            {
                using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
                {
                    Address = address;
                    Port    = port;
                }
            }
        }
    }
}
