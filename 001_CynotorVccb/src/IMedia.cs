/*
 * Platform audio hooks for capture, playback and feeding speaker buffers.
 */
namespace Cynotor.Vccb;

public interface IMedia
{
    void StartCapture();

    void StopCapture();

    void PlayAudio();

    void StopAudio();

    int GetPendingSpeakerBuffers();

    void SamplesToSpeaker(byte[] samples);
}
