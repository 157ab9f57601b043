/*
 * Test hooks: five numbered functions and a resampler test taking string parameters.
 */
namespace VoipCommonCodeBase.Extendable;

public interface Test
{
    void Function1();

    void Function2();

    void Function3();

    void Function4();

    void Function5();

    void TestResampler( string sourceSampleRate, string sourceBitDepth, string TargetSampleRate );
}
