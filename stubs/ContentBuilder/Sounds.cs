// Stands in for the XNA content pipeline and the missing sounds: every sound effect is a tenth
// of a second of silence, 16-bit mono PCM (mono so that OpenAL can position it in 3D).
namespace ContentBuilder
{
	public static class Sounds
	{
		private const int SampleRate = 22050;
		private const int Samples = SampleRate / 10;

		/// <summary>
		/// A SoundEffect .xnb: format header size and WAVEFORMATEX (PCM, 1 channel, rate, bytes per
		/// second, block align, bits, cbSize), data size and samples, loop start, loop length, duration ms.
		/// </summary>
		public static byte[] WriteSoundEffect()
		{
			var x = new XnbWriter();
			x.BeginObject(XnbWriter.Content + "SoundEffectReader");
			x.W.Write(18);
			x.W.Write((short)1);
			x.W.Write((short)1);
			x.W.Write(SampleRate);
			x.W.Write(SampleRate * 2);
			x.W.Write((short)2);
			x.W.Write((short)16);
			x.W.Write((short)0);
			x.W.Write(Samples * 2);
			x.W.Write(new byte[Samples * 2]);
			x.W.Write(0);
			x.W.Write(Samples);
			x.W.Write(Samples * 1000 / SampleRate);
			return x.ToArray();
		}
	}
}
