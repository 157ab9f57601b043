// Stand-in connection server (Server.cs): the user server's account requests.
using System;
using System.Security.Cryptography;
using System.Text;
using Messages;
using static ConnectionServer.Handlers;

namespace ConnectionServer
{
    /// <summary>
    /// The user server's account requests: creating a user, the label query, feedback.
    /// </summary>
    static class Account
    {
        [Request("UserAccount.Create")]
        static void Create(Link link, VoipClientAndConnectionServerMessage request)
        {
            UserAccountMessage create = request.ieUserAccountMessage.Message.Value;
            string name = create.ieUserInfo.m_cUserName.Value;
            UserAccountMessage reply = Reply(UserAccountMessage.EMessageType.CreateResponse);
            reply.ieUserResponse.Present = true;
            VoipClientAndConnectionServerMessage envelope = Envelope(reply);
            if (link.Server.Data.User(name) != null)
            {
                reply.ieUserResponse.m_eResponse = UserAccountMessage.UserResponse.EResponse.eNotAllowed;
                Refuse(envelope, "Account not created", "The user name " + name + " is taken", "Choose another user name.");
            }
            else
            {
                link.Server.Data.Users.Add(new User
                {
                    Name = name,
                    PasswordHash = Convert.ToHexStringLower(MD5.HashData(Encoding.ASCII.GetBytes(create.ieUserInfo.m_cPassword.Value))),
                    DisplayName = name,
                    Country = create.ieCountry.m_iCountry.Value,
                    WxxProduct = create.ieLabelInfo.Count > 0 ? create.ieLabelInfo[0].m_uiWxxProduct.Value : 0,
                });
                reply.ieUserResponse.m_eResponse = UserAccountMessage.UserResponse.EResponse.Success;
            }
            link.Send(envelope);
        }

        [Request("UserAccount.LabelQuery")]
        static void Labels(Link link, VoipClientAndConnectionServerMessage request)
        {
            UserAccountMessage reply = Reply(UserAccountMessage.EMessageType.LabelQuery);
            foreach (Label label in link.Server.Data.Labels)
                reply.ieLabelInfo.Add(new UserAccountMessage.LabelInfo { Present = true, m_uiProduct = label.Product, m_uiBrand = label.Brand, m_uiWxxProduct = label.WxxProduct, m_sDescription = label.Description });
            link.Send(Envelope(reply));
        }

        /// <summary>
        /// Feedback is stored for a known user with a text; anything else is refused.
        /// </summary>
        [Request("UserAccount.SendFeedbackRequest")]
        static void Feedback(Link link, VoipClientAndConnectionServerMessage request)
        {
            UserAccountMessage feedback = request.ieUserAccountMessage.Message.Value;
            User user = link.Server.Data.User(feedback.ieFeedback.m_sUserName.Value);
            bool stored = user != null && !string.IsNullOrWhiteSpace(feedback.ieFeedback.m_sUserFeedBack.Value);
            UserAccountMessage reply = Reply(UserAccountMessage.EMessageType.SendFeedbackRequest);
            reply.ieClientReference.Present = true;
            reply.ieClientReference.m_uiRequestNr = feedback.ieClientReference.m_uiRequestNr.Value;
            reply.ieResult.Present = true;
            reply.ieResult.m_bSuccess = stored;
            VoipClientAndConnectionServerMessage envelope = Envelope(reply);
            if (!stored)
            {
                reply.ieResult.m_sError = user == null ? "Unknown user" : "No feedback text";
                Refuse(envelope, "Feedback not sent", user == null ? "Feedback comes from a known user only" : "The feedback has no text", "Sign in and write your feedback again.");
            }
            link.Send(envelope);
        }
    }
}
