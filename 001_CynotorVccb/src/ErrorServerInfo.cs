/*
 * Keeps one shared copy of the latest error server message and serves its texts to the error
 * display, falling back to defaults supplied by the caller. StoreErrorServerMessage saves a
 * message and, when it carries error info, resets the usage flags and fills in statistics info.
 * Each text getter then marks its text as read. ClearErrorServerMessage reports that usage through
 * ReportUsage when statistics are enabled, then drops the message. The intended order is store,
 * read, clear, and all callers share the single instance and its message.
 */
using System;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb
{
    /// <summary>
    /// This handles state specific information used when communicating with ErrorServer.
    /// 
    /// The password and username specified in VoipCommonSettings is used when
    /// communicating with ErrorServer, meaning that 
    /// ErrorServerInfo must be used.. no additional settings are used.
    /// </summary>
    public class ErrorServerInfo
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        static private readonly ErrorServerInfo _Instance = new ErrorServerInfo();

        /// <summary>
        /// Starts with no message and statistics enabled; the Start overload with a
        /// SendErrorServerStatistics argument overwrites SendStatistics with that value.
        /// </summary>
        private ErrorServerInfo()
        {
            ErrorServerMessage = null;
            SendStatistics = true;
        }

        /// <summary>
        /// Returns the one object created by the static field initializer, so every caller sees the
        /// same stored message.
        /// </summary>
        public static ErrorServerInfo Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Used by Error. This is the message sent from ErrorServer to the App
        /// </summary>
        public Messages.ErrorServerMessage? ErrorServerMessage
        {
            get;
            private set;
        }

        /// <summary>
        /// Used by Error. If App shall report which texts has been read.
        /// </summary>
        internal bool SendStatistics { get; set; }

        /*---------------------------------------------------------------------
         * Used by Error
         */

        public void StoreErrorServerMessage(Messages.ErrorServerMessage message)
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
            this.ErrorServerMessage = message;

            // Usage flags are reset only when the message has error info, so the getters that run
            // next start with all four texts unread.
            if(this.ErrorServerMessage.ieErrorInfo.Present)
            {
                this.ErrorServerMessage.ieUsedInfo.Present = true;
                this.ErrorServerMessage.ieUsedInfo.bHeaderUsed = false;
                this.ErrorServerMessage.ieUsedInfo.bShortTextUsed = false;
                this.ErrorServerMessage.ieUsedInfo.bMediumTextUsed = false;
                this.ErrorServerMessage.ieUsedInfo.bLongTextUsed = false;
                // Statistics info already carried by the message is kept as it is; otherwise the
                // current account user name and the platform from the application's misc interface
                // are filled in.
                if(this.ErrorServerMessage.ieStatisticsInfo.Present is false)
                {
                    this.ErrorServerMessage.ieStatisticsInfo.Present = true;
                    this.ErrorServerMessage.ieStatisticsInfo.sUsername = vccb.account.Username;
                    this.ErrorServerMessage.ieStatisticsInfo.ePlatform = vccb._iMisc.Platform;
                }
            }
        }

        /*---------------------------------------------------------------------
         * Used by Error
         */
        public void ClearErrorServerMessage()
        {
            using var _ = CLogTrace.FunctionEntry(CLogTrace.ZERO);
            // Usage goes to the server only when statistics are on and the message has both error
            // info and usage info; in every other case the message is dropped without a report.
            if(   this.SendStatistics
              &&  this.ErrorServerMessage is not null
              && (bool)this.ErrorServerMessage.ieErrorInfo.Present
              && (bool)this.ErrorServerMessage.ieUsedInfo.Present
              )
            {
                Portal.ConnectionServer.ErrorServer.ReportUsage.Start(this.ErrorServerMessage);
            }
            // The message is cleared in both branches, so later getters return their defaults
            // until a new message is stored.
            this.ErrorServerMessage = null;
        }

        /*---------------------------------------------------------------------
         * Used by Error, to access userDefaultHeaderText
         */

        public String GetHeader(string defaultText)
        {
            if(this.ErrorServerMessage is not null)
            {
                // The header counts as read whenever a message exists, even when its error info is
                // absent and the default text is returned.
                this.ErrorServerMessage.ieUsedInfo.bHeaderUsed = true;
                if ((bool)this.ErrorServerMessage.ieErrorInfo.Present)
                {
                    return this.ErrorServerMessage.ieErrorInfo.sHeader;
                }
            }
            return defaultText;
        }

        /*---------------------------------------------------------------------
         * Used by Error
         */

        public String GetShortText(string defaultText)
        {
            if(this.ErrorServerMessage is not null)
            {
                this.ErrorServerMessage.ieUsedInfo.bShortTextUsed = true;
                if((bool)this.ErrorServerMessage.ieErrorInfo.Present)
                {
                    return this.ErrorServerMessage.ieErrorInfo.sShortText;
                }
            }
            return defaultText;
        }

        /*---------------------------------------------------------------------
         * Used by Error
         */

        public String GetMediumText(string defaultText)
        {
            if(this.ErrorServerMessage is not null)
            {
                this.ErrorServerMessage.ieUsedInfo.bMediumTextUsed = true;
                // Medium text needs both the error info and its own medium text element. For
                // example, error info present but no medium text returns the default, though the
                // flag above is still set.
                if ((bool)this.ErrorServerMessage.ieErrorInfo.Present && 
                    (bool)this.ErrorServerMessage.ieErrorInfo.ieMediumText.Present )
                {
                    return this.ErrorServerMessage.ieErrorInfo.ieMediumText.sMediumText;
                }
            }
            return defaultText;
        }

        /*---------------------------------------------------------------------
         * Used by Error
         */

        public String GetLongText(string defaultText)
        {
            if(this.ErrorServerMessage is not null)
            {
                this.ErrorServerMessage.ieUsedInfo.bLongTextUsed = true;
                if ((bool)this.ErrorServerMessage.ieErrorInfo.Present && 
                    (bool)this.ErrorServerMessage.ieErrorInfo.ieLongText.Present )
                {
                    return this.ErrorServerMessage.ieErrorInfo.ieLongText.sLongText;
                }
            }
            return defaultText;
        }

        /*---------------------------------------------------------------------
         * Used by ucImage, to get access to right type of error message graphic.
         */

        public Messages.ErrorServerMessage.ErrorInfo.EErrorType GetErrorType()
        {
            // With no message or no error info, Information is returned so the image always has a
            // type to show.
            if(this.ErrorServerMessage is not null && (bool)this.ErrorServerMessage.ieErrorInfo.Present)
            {
                return this.ErrorServerMessage.ieErrorInfo.eErrorType.Value;
            }

            return 
                Messages.ErrorServerMessage.ErrorInfo.EErrorType.Information;
        }
    }
}
