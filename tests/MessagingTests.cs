/*
 * Checks the message encoding round trip: messages are built field by field, encoded, decoded into
 * a fresh instance and compared, then re-encoded to confirm the bytes do not change. Encoded is
 * the shared helper that copies the encoding out of a message's buffer. Further tests cover a
 * message type that knows none of the elements it decodes, one element accepted in two layouts,
 * and the MessageCache that hands out and reuses message instances.
 */
using System;
using System.Linq;
using System.Net;
using Cynotor.Ng.Messaging;
using Messages;
using Xunit;

namespace Cynotor.Tests
{
    public class MessagingTests
    {
        /// <summary>
        /// Only the first EncodedBufferSize bytes of EncodedBuffer belong to the encoding; they are
        /// copied into a new array.
        /// </summary>
        static byte[] Encoded(CMessage message)
        {
            message.Encode();
            return message.EncodedBuffer.Take(message.EncodedBufferSize).ToArray();
        }

        [Fact]
        public void MessageWithAllKindsOfFieldsComesBackEqual()
        {
            // A whole message carried as an element field, with only its header set.
            var error = new ErrorServerMessage();
            error.ieErrorInfo.Present = true;
            error.ieErrorInfo.sHeader = "No credit";

            // Carried as raw payload data rather than as a typed field; the receiver decodes it
            // separately below.
            var payload = new ConnectionServerMessage();
            payload.ieResult.Present = true;
            payload.ieResult.m_sDescription = "relayed";

            var sent = new UserServerMessage();
            sent.ieMessageType.Present = true;
            sent.ieMessageType.eMessageType = UserServerMessage.EMessageType.mtAddPhoneNumber;
            sent.ieUserName.Present = true;
            sent.ieUserName.sUserName = "alice";
            // Only index 1 is filled, yet the decoded message reports two entries, as asserted
            // below.
            sent.iePhoneNrInfo[1].sPhoneNr = "+31201234567";
            sent.iePhoneNrInfo[1].ePhoneNrType = UserServerMessage.EPhoneNrType.pntMobile;
            sent.m_ieErrorServerMessage.Present = true;
            sent.m_ieErrorServerMessage.Message = error;
            sent.iePayload.Present = true;
            sent.iePayload.Data = payload;
            // Compared by ticks after decoding, so the round trip must keep the value's full
            // precision.
            var created = new DateTime(2026, 12, 13, 10, 30, 0, DateTimeKind.Utc);
            sent.ieWebSessions[0].UtcCreation = created;
            byte[] wire = Encoded(sent);

            var got = new UserServerMessage();
            // Decode reports bad input through its bool result, which is asserted.
            Assert.True(got.Decode(wire, wire.Length));

            Assert.Equal(UserServerMessage.EMessageType.mtAddPhoneNumber, got.ieMessageType.eMessageType.Value);
            Assert.Equal("alice", got.ieUserName.sUserName.Value);
            Assert.Equal(2, got.iePhoneNrInfo.Count);
            Assert.Equal("+31201234567", got.iePhoneNrInfo[1].sPhoneNr.Value);
            Assert.Equal(UserServerMessage.EPhoneNrType.pntMobile, got.iePhoneNrInfo[1].ePhoneNrType.Value);
            Assert.Equal("No credit", got.m_ieErrorServerMessage.Message.Value.ieErrorInfo.sHeader.Value);
            var gotPayload = new ConnectionServerMessage();
            // The payload comes back as bytes and needs its own Decode into the message type it
            // was built from.
            Assert.True(gotPayload.Decode(got.iePayload.Data));
            Assert.Equal("relayed", gotPayload.ieResult.m_sDescription.Value);
            Assert.Equal(created.Ticks, got.ieWebSessions[0].UtcCreation.Value.Ticks);
            // Re-encoding the decoded message must give byte for byte the same wire as the
            // original.
            Assert.Equal(wire, Encoded(got));
        }

        [Fact]
        public void UnknownElementsComeOutOfAReEncodeUnchanged()
        {
            var sent = new PortalMessage();
            sent.ieSessionId.Present = true;
            sent.ieSessionId.m_uiId = 7;
            sent.ieFailDescription.Present = true;
            sent.ieFailDescription.m_sDescription = "gone";
            byte[] wire = Encoded(sent);

            // An SMS message knows neither element.
            var other = new SmsMessage();
            // Neither element is known to this type, yet decoding succeeds and keeps them.
            Assert.True(other.Decode(wire, wire.Length));

            // Re-encoding writes the kept elements back, so the bytes match the PortalMessage
            // encoding exactly.
            Assert.Equal(wire, Encoded(other));

            // An element whose length runs up to the int maximum, far past the end, is refused.
            byte[] tooLong = wire.Take(8).Concat(new byte[] { 0x7F, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0 }).ToArray();
            // Decode must return false for this input rather than succeed.
            Assert.False(other.Decode(tooLong, tooLong.Length));
        }

        [Fact]
        public void BackwardsCompatibleAddressReadsBothLayouts()
        {
            var sent = new VoipClientAndConnectionServerMessage();
            sent.ieOverruleClientPublicIpAddress.Present = true;
            sent.ieOverruleClientPublicIpAddress.Address = IPAddress.Parse("2001:db8::5");
            byte[] wire = Encoded(sent);

            var got = new VoipClientAndConnectionServerMessage();
            Assert.True(got.Decode(wire, wire.Length));
            Assert.Equal(IPAddress.Parse("2001:db8::5"), got.ieOverruleClientPublicIpAddress.Address.Value);

            // An old peer's element: version 1 and a bare 4-byte address.
            byte[] hash = ((IIE)sent.ieOverruleClientPublicIpAddress).IEHashBytes;
            byte[] old = hash.Concat(new byte[] { 0, 0, 0, 5, 1, 10, 1, 2, 3 }).ToArray();
            // The same Decode call accepts the old layout and yields the IPv4 address, replacing
            // the IPv6 value left by the previous decode.
            Assert.True(got.Decode(old, old.Length));
            Assert.Equal(IPAddress.Parse("10.1.2.3"), got.ieOverruleClientPublicIpAddress.Address.Value);
        }

        [Fact]
        public void MessageCacheHandsBackAReleasedMessageCleared()
        {
            // The framework is started before the cache is used.
            Framework.EnsureStarted();
            var cache = new MessageCache();

            SmsMessage first = cache.Claim<SmsMessage>();
            first.ieText.Present = true;
            first.ieText.m_sText = "hello";
            SmsMessage released = first;
            // Release takes the variable by ref and sets it to null, so the caller no longer holds
            // the released message.
            cache.Release(ref first);

            Assert.Null(first);
            SmsMessage again = cache.Claim<SmsMessage>();
            // The released instance is handed out again, and the text element that was set before
            // is no longer present.
            Assert.Same(released, again);
            Assert.False(again.ieText.Present);
            // A second Claim while the first is still held gets another instance, not the one just
            // claimed.
            Assert.NotSame(again, cache.Claim<SmsMessage>());
        }
    }
}
