/*
 * Chooses which proxy the next connection attempt uses and keeps the search going across restarts
 * through ISettings. getProxy walks the normal proxy list in groups of groupSize. It hands out up
 * to groupSize entries from the group starting at timedStartPosition, then either blocks
 * (TimeLimited) until slowdownTimeSec has passed since timedStartTime or moves on to the next
 * group. proxyAppearsUsable anchors the search on the group that holds a working proxy.
 * savePasResponse takes proxies, emergency proxies, DNS records and options from a gateway
 * response and persists them; readAndCompare then swaps them in and restarts the search when the
 * list changed. Times from ISettings are treated as milliseconds, since every difference is
 * divided by 1000 before being compared with a second count.
 */
using System;
using System.Collections.Generic;
using static cynotor.ng;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.Private;

namespace Cynotor.Ng.Connections.Vtp.proxy
{
    /// <summary>
    /// Keeps track on the selected proxies.
    /// </summary>
    public class ProxySelection
    {
        //settings key constants
        const string KEY_DNS      = "VTP_DNS";
        const string KEY_SETTINGS = "VTP_Settings";

        //static/dynamic parameters
        public bool TimeLimited { get; private set; }
        const int PROXY_SLOWDOWN_TIME_SEC             = 4 * 3600; //4 hours
        const int PROXY_GROUP_SIZE                    = 2;
        const int PROXY_RESET_SEARCH_POSITION_TIMEOUT_SEC = 120; //Reset search from start after timeout

        //settings
        public VtpSettings VtpSettings { get; private set; }

        //vars
        private int connectedPosition   = 0;
        /// <summary>
        /// Time the current group was entered; the slowdown window is measured from here, and it is
        /// persisted together with timedStartPosition.
        /// </summary>
        private long timedStartTime      = 0;
        /// <summary>
        /// Index of the first proxy of the current group; getProxy adds selectPosition to it to
        /// pick, and clamps it to the list count when it advances.
        /// </summary>
        private int timedStartPosition  = 0;
        private int selectPosition      = 0;         //index within group of 'groupSize' proxies.
        
        /// <summary>
        /// These three start at the constants and are replaced in the constructor by gateway
        /// options that parse; readAndCompare refreshes only the first two.
        /// </summary>
        private int groupSize = PROXY_GROUP_SIZE;
        private int slowdownTimeSec = PROXY_SLOWDOWN_TIME_SEC;
        private int resetSearchPositionTimeoutSec = PROXY_RESET_SEARCH_POSITION_TIMEOUT_SEC;

        /// <summary>
        /// Set when the last usable proxy was an emergency one; getFailedProxies then reports the
        /// normal proxies before timedStartPosition.
        /// </summary>
        private bool emergencyConnected = false;
        /// <summary>
        /// Time of the previous getProxy call; a gap of resetSearchPositionTimeoutSec or more
        /// restarts the current group at selectPosition 0.
        /// </summary>
        private long resetSearchPositionTime = 0;

        private ISettings iSetting = null;

        /// <summary>
        /// Rebuilds state from ISettings. The persisted normal proxies and options go into a fresh
        /// VtpSettings, the tunables are parsed from those options, and the timed search is
        /// restored; a stored -1 for a time or position means nothing was stored.
        /// </summary>
        public ProxySelection(ISettings iSetting)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                this.VtpSettings = new VtpSettings();
                this.iSetting = iSetting;

                TimeLimited = false;
                List<VtpSettings.Proxy> l = null;
                Dictionary<string, string> options = null;

                //Load persisted settings

                l = iSetting.GetProxies();
                if (l != null)
                {
                    foreach (VtpSettings.Proxy p in l)
                    {
                        this.VtpSettings.lNormalProxies.Add(p);
                    }
                }

                options = iSetting.GetOptions();
                if (options != null)
                {
                    // The fresh VtpSettings starts with an empty dictionary, so any stored options
                    // go into a new one; the keys come from a single dictionary, so Add meets no
                    // duplicates here.
                    if (this.VtpSettings.lOptions == null || options.Count > this.VtpSettings.lOptions.Count) this.VtpSettings.lOptions = new Dictionary<string, string>();
                    
                    foreach (string name in options.Keys)
                    {
                        string val = options[name];
                        int cnt = this.VtpSettings.lOptions.Count;

                        this.VtpSettings.lOptions.Add(name, val);
                    }
                }
                
                //************** Get the client settings 
                string v;
                v = getClientSetting("Proxy_GroupSize");
                // The minimum of 1 makes a group size of 0 or less fall back to PROXY_GROUP_SIZE.
                groupSize = parseClientSetting(v, PROXY_GROUP_SIZE, 1);

                v = getClientSetting("Proxy_SlowDownTimeSeconds");
                // With int.MinValue as the minimum, any number except -1 is taken, negatives
                // included; a negative slowdown is met at once while the clock moves forward, so
                // the search does not wait.
                slowdownTimeSec = parseClientSetting(v, PROXY_SLOWDOWN_TIME_SEC, int.MinValue);

                v = getClientSetting("Proxy_ResetSearchPositionTimeoutSeconds");
                resetSearchPositionTimeoutSec = parseClientSetting(v, PROXY_RESET_SEARCH_POSITION_TIMEOUT_SEC, int.MinValue);

                //********** Prepare the time based proxy selection
                this.timedStartTime = iSetting.GetTimedStartTime();
                // With no stored start time the slowdown window starts now, so when the first
                // group is spent getProxy reports TimeLimited until slowdownTimeSec has passed.
                if (timedStartTime == -1) timedStartTime = iSetting.GetTime();
                int pos = iSetting.GetTimedStartPosition();
                this.timedStartPosition = pos > -1 ? pos : 0;
                this.resetSearchPositionTime = iSetting.GetSearchPositionTime();
                // With 0, the gap seen by the first getProxy is the current time value itself,
                // which restarts the group once that exceeds the timeout.
                if (this.resetSearchPositionTime == -1) this.resetSearchPositionTime = 0;
            }
        }

        /// <summary>
        /// Writes the live options and normal proxy list back through ISettings; the search
        /// position and times are persisted separately as they change.
        /// </summary>
        public void persistSettings()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                iSetting.SetOptions(this.VtpSettings.lOptions);
                iSetting.SetProxies(this.VtpSettings.lNormalProxies);
            }
        }

        /// <summary>
        /// Restarts only within the current group; timedStartPosition and the slowdown timer are
        /// kept.
        /// </summary>
        public void proxySearchReset()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                this.selectPosition = 0;
            }
        }
        

        /// <summary>
        /// The actual selection of proxies. A proxy should not be selecteded twice, or until everyone has been tried.
        /// We start at position 0 in the established list (timedStartPosition == 0) and try the first 'groupSize' proxies.
        /// Next time we try the second 'groupSize' proxies (timedStartPosition == 2nd groupSize), and so on, until we either find one or reach the end of the list.
        /// The algorithm is time based, meaning that once one way found, the 'timedStartPosition' is set to the group were the found proxy is in.
        /// So if we found a proxy in the 2nd group, next time again the 2nd group is tried.
        /// Once one has been found and connection is ok, the algorithm only steps to the next group if at least 4 hours has been passed.
        /// If one fails, it will step to the next group.
        /// </summary>
        public VtpSettings.Proxy getProxy()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                TimeLimited = false;
                VtpSettings.Proxy proxy = null;

                if (this.VtpSettings != null && this.VtpSettings.lNormalProxies != null)
                {
                    // An empty list returns null before any counter or stored time is touched, and
                    // TimeLimited stays false.
                    if (this.VtpSettings.lNormalProxies.Count == 0)
                    {
                        logtrace.Log("No known proxies");
                        return null;
                    }
                }

                long currentTime = iSetting.GetTime();
                logtrace.FwTrace(Activity.Vtp, "CurrentTime             = {0}", currentTime);
                logtrace.FwTrace(Activity.Vtp, "ResetSearchPositionTime = {0}", this.resetSearchPositionTime);

                // Example: last call at t=1,000,000 ms, now t=1,130,000 ms; 130 s is at least 120
                // s, so the group is retried from its first proxy.
                if (((currentTime - this.resetSearchPositionTime) / 1000) >= this.resetSearchPositionTimeoutSec)
                {
                    logtrace.FwTrace(Activity.Vtp, "ResetSearchPositionTimeout. Too much time has passed since the previous attempt. Reset to SelectPosition 0.");
                    this.selectPosition = 0;
                }

                // Every call that gets past the empty check records its time, so the timeout
                // measures the gap between consecutive calls, not the time since the group
                // started.
                this.resetSearchPositionTime = currentTime;
                iSetting.ResetSearchPositionTime(this.resetSearchPositionTime);

                // The index is group start plus offset; past the end of the list proxy stays null,
                // yet selectPosition still advances below.
                if (this.VtpSettings.lNormalProxies != null && timedStartPosition + selectPosition < this.VtpSettings.lNormalProxies.Count)
                {
                    proxy = this.VtpSettings.lNormalProxies[timedStartPosition + selectPosition];
                    logtrace.FwTrace(Activity.Vtp, "Selected Proxy: {0}", proxy.toString());
                }
                else
                {
                    logtrace.Log("No proxy selected because we are at the end of the list");
                }

                this.selectPosition++;
                logtrace.FwTrace(Activity.Vtp, "SelectPosition: {0}; TimedStartPosition: {1}; GroupSize: {2};", this.selectPosition, timedStartPosition, groupSize);

                // Trace with groupSize 2 and timedStartPosition 0: two calls return indexes 0 and
                // 1 (selectPosition 1, then 2); the third picks index 2 and makes selectPosition
                // 3, so the group is spent and the branch below decides.
                if (this.selectPosition <= groupSize)
                {
                    logtrace.FwTrace(Activity.Vtp, "Selection is OK");
                    return proxy;
                }
                else
                {
                    //We've tried 'groupSize' proxies. Check time, if time is not up yet block, otherwise advance to next 'groupSize' proxies.
                    if (((currentTime - this.timedStartTime) / 1000) < this.slowdownTimeSec)
                    {
                        logtrace.FwTrace(Activity.Vtp, "Reached TimedStartPosition but we have to wait to enter this area (Elapsed: {0}sec Waittime: {1}sec)", (currentTime - timedStartTime) / 1000, this.slowdownTimeSec);
                        this.selectPosition = 0;
                        TimeLimited = true;
                        return null;
                    }
                    else
                    {
                        logtrace.FwTrace(Activity.Vtp, "Enough time has passed. Enter the new group of proxies");

                        this.selectPosition = 0;
                        this.timedStartTime = currentTime;
                        // When groupSize has not changed during the round, the proxy picked on
                        // this call sits at old start plus groupSize, which is the new start; with
                        // 0 + 2 it is index 2, the first proxy of the group just entered.
                        this.timedStartPosition += groupSize;

                        if (this.VtpSettings.lNormalProxies != null) {
                            // Clamping to the count makes later picks fall past the end and yield
                            // null instead of indexing out of range.
                            this.timedStartPosition = Math.Min(this.timedStartPosition, this.VtpSettings.lNormalProxies.Count);
                        }
                        else {
                            this.timedStartPosition = Math.Min(this.timedStartPosition, 0);
                        }

                        // Persisted so that a new instance, whose constructor reads these values,
                        // resumes at this group and time.
                        iSetting.SetTimedStartTime(this.timedStartTime);
                        iSetting.SetTimedStartPosition(this.timedStartPosition);

                        if (this.VtpSettings.lNormalProxies == null ||  this.selectPosition > this.VtpSettings.lNormalProxies.Count)
                        {
                            logtrace.Log("We're at the end of the proxy list and none of them appear to be working");
                            return null; // End of list
                        }
                        else
                        {
                            //Determine proxy
                            if (proxy == null)
                            {
                                logtrace.Log("No valid proxy found");
                                return null;
                            }
                            else
                            {
                                logtrace.FwTrace(Activity.Vtp, "Return proxy at {0} with servicename {1}", IpAddress.IntToString(proxy.Address), proxy.ServiceName);
                                return proxy;
                            }
                        }
                    }
                }
            }

        }

        //Retrieve the value for 'key' that is contained in the lOptions record received from the gateway.
        public string getClientSetting(String key)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                if (this.VtpSettings != null && this.VtpSettings.lOptions != null)
                {
                    if (this.VtpSettings.lOptions.ContainsKey(key))
                    {
                        return this.VtpSettings.lOptions[key];
                    }
                }

                // null means no value: the callers keep their defaults.
                return null;
            }

        }

        /// <summary>
        /// Linear search of lDns that returns the first record whose Name equals the lower-cased
        /// host. The stored name is compared as it is, case included. A name with several addresses
        /// has several records, so only the first endpoint is returned. A null host throws once
        /// lDns has entries.
        /// </summary>
        public VtpSettings.Dns getDnsRecord(string host)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                if (this.VtpSettings != null && this.VtpSettings.lDns != null)
                {
                    for (int i = 0; i < this.VtpSettings.lDns.Count; i++)
                    {
                        if (this.VtpSettings.lDns[i].Name.Equals(host.ToLower()))
                        {
                            return this.VtpSettings.lDns[i];
                        }
                    }
                }

                return null;
            }
        }


        /// <summary>
        /// Called with the proxy that worked. For an emergency proxy it only records that fact. For
        /// a normal proxy it anchors the search on that proxy's group, so later getProxy calls
        /// start there, and the slowdown window restarts now.
        /// </summary>
        public void proxyAppearsUsable(VtpSettings.Proxy proxy)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {

                if (proxy.Emergency)
                {
                    this.emergencyConnected = true;
                    this.connectedPosition  = 0;
                }
                else
                {

                    this.emergencyConnected = false;
                    // getProxy increments selectPosition after picking, so -1 gives the index of
                    // the proxy it last handed out.
                    this.connectedPosition = timedStartPosition + selectPosition - 1;

                    int i;
                    // Finds the group start: with groupSize 2 and connectedPosition 3 the loop
                    // stops at i = 2. If the index lies outside the list, no group matches and the
                    // start position and time keep their old values, which are still persisted
                    // below.
                    for (i = 0; i < this.VtpSettings.lNormalProxies.Count; i += groupSize)
                    {
                        // The group from i to i + groupSize - 1 that holds the working proxy.
                        if (this.connectedPosition >= i && this.connectedPosition < (i + groupSize))
                        {
                            this.timedStartPosition = i;
                            this.timedStartTime = iSetting.GetTime();
                            break;
                        }
                    }

                    // The next getProxy begins at the first proxy of the anchored group.
                    this.selectPosition  = 0;

                    //In order to remember the searchposition, the current search time and position need to be persisted between VTP instances.

                    iSetting.SetTimedStartTime(this.timedStartTime);
                    iSetting.SetTimedStartPosition(this.timedStartPosition);
                }
            }

        }

        
        /// <summary>
        /// Accepts only PasInfoResponse messages. The response's proxy, emergency and option lists
        /// fill a fresh newSettings. Each DNS endpoint that passes the checks is added both to the
        /// live settings and to newSettings. Non-empty lists are persisted, and readAndCompare
        /// decides whether newSettings becomes live.
        /// </summary>
        public void savePasResponse(PasClientMessage message)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                
                if (!message.ieMessageType.Present)
                {
                    logtrace.FwTrace(Activity.Vtp, "Missing IE: MessageType. Will not save response.");
                    return;
                }

                if (message.ieMessageType.m_eMessageType.Value != PasClientMessage.MessageType.EMessageType.PasInfoResponse)
                {
                    logtrace.FwTrace(Activity.Vtp, "Invalid MessageType. Cannot save response.");
                    return;
                }

                bool saveSettings = false;

                VtpSettings newSettings = new VtpSettings();

                if (message.ieProxyList.Present)
                {
                    // A present proxy list marks the response for saving even when it is empty;
                    // the emergency list below does so only when it has entries.
                    saveSettings = true;
                    newSettings.lNormalProxies.Clear();

                    for (int i = 0; i < message.ieProxyList.Count; i++)
                    {
                        uint address = IpAddress.StringToInt(message.ieProxyList[i].Address.Value);
                        logtrace.FwTrace(Activity.Vtp, "Supplied a proxy at [{0}] with service name [{1}]",
                                message.ieProxyList[i].Address.Value, message.ieProxyList[i].ServiceName.Value);
                        VtpSettings.Proxy p = new VtpSettings.Proxy
                        {
                            Emergency   = false,
                            Address     = address,
                            ServiceName = message.ieProxyList[i].ServiceName.Value
                        };
                        newSettings.lNormalProxies.Add(p);
                    }
                }
                
                if (message.ieEmergencyList.Present)
                {
                    newSettings.lEmergencyProxies.Clear();

                    for (int i = 0; i < message.ieEmergencyList.Count; i++)
                    {
                        saveSettings = true;
                        uint address = IpAddress.StringToInt(message.ieEmergencyList[i].Address.Value);
                        logtrace.FwTrace(Activity.Vtp, "Supplied an emergency proxy at [{0}] with service name [{1}]",
                                message.ieEmergencyList[i].Address.Value, message.ieEmergencyList[i].ServiceName.Value);
                        VtpSettings.Proxy p = new VtpSettings.Proxy
                        {
                            Emergency   = true,
                            Address     = address,
                            ServiceName = message.ieEmergencyList[i].ServiceName.Value
                        };
                        newSettings.lEmergencyProxies.Add(p);
                    }
                }

                // DNS data alone does not set saveSettings, so a response with only DNS records
                // changes the live lDns but never reaches readAndCompare.
                if (message.ieDnsResponse.Present)
                {
                    // goodData is shared by all records of the response: after one bad address or
                    // port, no further endpoint is added, in this record or any later one.
                    bool goodData = true;
                    for (int i = 0; i < message.ieDnsResponse.Count; i++)
                    {
                        logtrace.FwTrace(Activity.Vtp, "Supplied DNS name [{0}]",
                                message.ieDnsResponse[i].Name.Value);

                        DnsRecord d = new DnsRecord(message.ieDnsResponse[i].Name.Value, iSetting);

                        foreach (PasClientMessage.CDnsResponse.Address a in message.ieDnsResponse[i].Addresses)
                        {
                            uint address = IpAddress.StringToInt(a.IpAddress.Value);

                            // b1 is the high byte of the address value and b4 the low byte.
                            short b1 = (byte)((address & 0xff000000) >> 24);
                            short b4 = (byte)((address & 0xff));

                            //0 < b4 < 224   and  0 < b1
                            if (b4 <= 0 || b4 >= 224 || b1 == 0) //Valid IP range. Approximation.
                            {
                                logtrace.FwTrace(Activity.Vtp, "Supplied address '{0}' for DNS name '{1}'. Invalid, do not update.", a.IpAddress.Value, message.ieDnsResponse[i].Name.Value);
                                goodData = false;
                            }

                            // Accepted ports are 1 to 65534.
                            if (a.Port.Value <= 0 || a.Port.Value >= 65535)
                            {
                                logtrace.FwTrace(Activity.Vtp, "Supplied port '{0}' for DNS name '{1}'. Invalid, do not update.", a.Port.Value, message.ieDnsResponse[i].Name.Value);
                                goodData = false;
                            }

                            

                            if (goodData)
                            {
                                logtrace.FwTrace(Activity.Vtp, "  {0}:{1}", a.IpAddress.Value,a.Port.Value);
                                // Added to the live settings and to newSettings, so they are
                                // kept when readAndCompare swaps in newSettings.
                                this.VtpSettings.lDns.Add(new VtpSettings.Dns(message.ieDnsResponse[i].Name.Value, new VtpSettings.Dns.EndPoint(address, (uint)a.Port.Value)));
                                newSettings.lDns.Add(new VtpSettings.Dns(message.ieDnsResponse[i].Name.Value, new VtpSettings.Dns.EndPoint(address, (uint)a.Port.Value)));
                            }
                        }
                        
                    }

                    
                }

                if (message.ieOptionsList.Present)
                {
                    saveSettings = true;
                    // Dictionary.Add throws ArgumentException if the response repeats an option
                    // name.
                    newSettings.lOptions.Clear();

                    for (int i = 0; i < message.ieOptionsList.Count; i++)
                    {
                        logtrace.FwTrace(Activity.Vtp, "Supplied option: {0} = {1}",
                                message.ieOptionsList[i].Name.Value, message.ieOptionsList[i].Value.Value);
                        newSettings.lOptions.Add(message.ieOptionsList[i].Name.Value, message.ieOptionsList[i].Value.Value);
                    }
                }

                if (saveSettings)
                {
                    logtrace.FwTrace(Activity.Vtp, "Settings: {0}", newSettings.ToString());
                    // Only non-empty lists are persisted, so an empty list in the response leaves
                    // the stored one in place.
                    if (newSettings.lEmergencyProxies != null && newSettings.lEmergencyProxies.Count > 0) iSetting.SetEmergencyProxies(newSettings.lEmergencyProxies);
                    if (newSettings.lNormalProxies != null && newSettings.lNormalProxies.Count > 0) iSetting.SetProxies(newSettings.lNormalProxies);
                    if (newSettings.lOptions != null && newSettings.lOptions.Count > 0) iSetting.SetOptions(newSettings.lOptions);
                    // Passing true means a changed proxy list restarts the search from the first
                    // group.
                    readAndCompare(true, newSettings);
                }
            }
        }

        /// <summary>
        /// Compares the normal proxies of newSettings with the live ones. If they differ and the
        /// new list is non-empty, the search restarts (when asked) and newSettings becomes live.
        /// With an empty new list the live settings stay, so that response's options and emergency
        /// proxies are not applied. Group size and slowdown are then re-read from whichever options
        /// are live.
        /// </summary>
        private void readAndCompare(bool resetSearchWhenNew, VtpSettings newSettings)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                logtrace.FwTrace(Activity.Vtp, "ResetSearchWhenNew = {0}", resetSearchWhenNew);

                bool errorOrSame = true;

                //compare lists
                if (newSettings.lNormalProxies.Count == this.VtpSettings.lNormalProxies.Count)
                {
                    for (int i = 0; i < this.VtpSettings.lNormalProxies.Count; i++)
                    {
                        VtpSettings.Proxy newProxy = newSettings.lNormalProxies[i];
                        VtpSettings.Proxy oldProxy = this.VtpSettings.lNormalProxies[i];
                        if (newProxy.Address != oldProxy.Address || !newProxy.ServiceName.Equals(oldProxy.ServiceName))
                        {
                            errorOrSame = false;
                            logtrace.FwTrace(Activity.Vtp, "Proxy list is updated");  //new or change not checked
                            break;
                        }
                    }
                }
                else
                {
                    logtrace.FwTrace(Activity.Vtp, "Proxy list is updated (size is different)");
                    errorOrSame = false;
                }

                if (!errorOrSame && newSettings.lNormalProxies.Count > 0)
                {
                    if (resetSearchWhenNew)
                    {
                        //start with fresh round of proxies.
                        //next time new proxies 0 - GROUP_SIZE are used
                        timedStartPosition = 0;
                        // With timedStartTime 0 the slowdown check measures elapsed time from zero
                        // rather than from a recent group switch.
                        timedStartTime = 0;
                        selectPosition = 0;
                        this.iSetting.SetTimedStartTime(timedStartTime);
                        this.iSetting.SetTimedStartPosition(timedStartPosition);

                        logtrace.FwTrace(Activity.Vtp, "Reset timedStartPos to 0. New total proxies: {0}", newSettings.lNormalProxies.Count);
                    }

                    logtrace.FwTrace(Activity.Vtp, "Using new proxy list for next request");
                    this.VtpSettings = newSettings;
                }
                else if (newSettings.lNormalProxies.Count > 0)
                {
                    // The same proxies: the search goes on, with the response's options and
                    // emergency proxies.
                    this.VtpSettings = newSettings;
                }

                //************** Also update the client options, just in case
                string v = getClientSetting("Proxy_GroupSize");
                this.groupSize = parseClientSetting(v, PROXY_GROUP_SIZE, 1);

                v = getClientSetting("Proxy_SlowDownTimeSeconds");
                this.slowdownTimeSec = parseClientSetting(v, PROXY_SLOWDOWN_TIME_SEC, int.MinValue);


            }
            
        }

        /// <summary>
        /// Returns defaultValue for null, text that is not an int, the value -1, or anything below
        /// minValue; for example ("3", 2, 1) gives 3, ("0", 2, 1) gives 2, and ("-1", 14400,
        /// int.MinValue) gives 14400.
        /// </summary>
        private static int parseClientSetting(string v, int defaultValue, int minValue)
        {
            int n;
            if (v == null || !int.TryParse(v, out n) || n == -1 || n < minValue) return defaultValue;
            return n;
        }

        /// <summary>
        /// Lists the normal proxies treated as tried without success. If the connected index is at
        /// or past groupSize, it returns the first groupSize proxies (groupSize 2 and
        /// connectedPosition 5 give indexes 0 and 1). If an emergency proxy is connected, it
        /// returns every proxy before timedStartPosition, capped at the list count. Otherwise the
        /// list is empty.
        /// </summary>
        public List<VtpSettings.Proxy> getFailedProxies()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                List<VtpSettings.Proxy> l = new List<VtpSettings.Proxy>();

                int endIdx = 0;

                if (connectedPosition >= groupSize)
                {
                    endIdx = groupSize;
                }
                else if (emergencyConnected)
                {
                    if (this.VtpSettings.lNormalProxies != null)
                    {
                        endIdx = Math.Min(timedStartPosition, this.VtpSettings.lNormalProxies.Count);
                    }
                    else
                    {
                        endIdx = timedStartPosition;
                    }
                }

                for (int i = 0; i < endIdx; i++)
                {
                    if (this.VtpSettings.lNormalProxies != null)
                    {
                        l.Add(this.VtpSettings.lNormalProxies[i]);
                    }
                }

                return l;
            }
        }

    }
}
