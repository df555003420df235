/*
 * Records from the default microphone into an AudioClip and writes a clip out as a 16-bit PCM WAV
 * file. BeginRecord and EndRecord are used as a pair around a recording. SaveWavFile gets its
 * sample bytes from ConvertAudioClipToPCM16, which first strips zero samples from both ends
 * through Trim and then scales the floats to shorts. It then writes a 44-byte RIFF header in front
 * of those bytes. Trim does its work in one static list that every call shares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Text;

[SLua.CustomLuaClassAttribute]
public class AudioUtils
{
    /// <summary>
    /// Length in seconds passed to Microphone.Start; the recording does not loop, so it stops
    /// filling once this time is reached.
    /// </summary>
    private const int MAX_RECORD_TIME = 60;
    /// <summary>
    /// Bytes in the WAV header written by SaveWavFile: 12 for the RIFF chunk head, 24 for the fmt
    /// chunk and 8 for the data chunk head.
    /// </summary>
    private const int HEADER_SIZE = 44;

    /// <summary>
    /// Scratch list for Trim, cleared at the start of each call.
    /// </summary>
    private static List<float> samplesList = new List<float>();

    /// <summary>
    /// 開始録音
    /// </summary>
    /// <returns></returns>
    public static AudioClip BeginRecord()
    {
        // Uses the default device (null), does not loop, and records at 16000 Hz.
        AudioClip clip = Microphone.Start(null, false, MAX_RECORD_TIME, 16000);
        return clip;
    }

    /// <summary>
    /// 結束录音
    /// </summary>
    public static void EndRecord()
    {
        Microphone.End(null);
    }

    /// <summary>
    /// clip 转wav文件
    /// </summary>
    /// <param name="clip"></param>
    /// <param name="filePath"></param>
    public static void SaveWavFile(AudioClip clip, string filePath)
    {
        if (clip == null)
        {
            return;
        }

        int freq = clip.frequency;
        int channels = clip.channels;

        // Trimmed zero samples are not counted, so the header sizes below use this length rather
        // than clip.samples.
        byte[] bytes = ConvertAudioClipToPCM16(clip);
        FileStream fileStream = new FileStream(filePath, FileMode.Create);
        fileStream.Seek(0, SeekOrigin.Begin);

        byte[] riff = Encoding.UTF8.GetBytes("RIFF");
        fileStream.Write(riff, 0, 4);

        // The RIFF size counts everything after this field: 36 header bytes plus the data; e.g.
        // 32000 data bytes gives 32036.
        byte[] chunkSize = BitConverter.GetBytes(HEADER_SIZE - 8 + bytes.Length);
        fileStream.Write(chunkSize, 0, 4);

        byte[] wave = Encoding.UTF8.GetBytes("WAVE");
        fileStream.Write(wave, 0, 4);

        byte[] fmt = Encoding.UTF8.GetBytes("fmt ");
        fileStream.Write(fmt, 0, 4);

        byte[] subChunk1 = BitConverter.GetBytes(16);
        fileStream.Write(subChunk1, 0, 4);

        ushort pcmFormat = 1;
        byte[] audioFormat = BitConverter.GetBytes(pcmFormat);
        fileStream.Write(audioFormat, 0, 2);

        byte[] numChannels = BitConverter.GetBytes(channels);
        fileStream.Write(numChannels, 0, 2);

        byte[] sampleRate = BitConverter.GetBytes(freq);
        fileStream.Write(sampleRate, 0, 4);

        // Bytes per second at 16 bits; e.g. 16000 Hz mono gives 32000.
        byte[] byteRate = BitConverter.GetBytes(freq * channels * 2);
        fileStream.Write(byteRate, 0, 4);

        ushort blockAlign = (ushort)(channels * 2);
        fileStream.Write(BitConverter.GetBytes(blockAlign), 0, 2);

        ushort bps = 16;
        byte[] bitsPerSample = BitConverter.GetBytes(bps);
        fileStream.Write(bitsPerSample, 0, 2);

        byte[] datastring = Encoding.UTF8.GetBytes("data");
        fileStream.Write(datastring, 0, 4);

        byte[] subChunk2 = BitConverter.GetBytes(bytes.Length);
        fileStream.Write(subChunk2, 0, 4);

        fileStream.Write(bytes, 0, bytes.Length);

        fileStream.Flush();
        fileStream.Close();
    }

    /// <summary>
    /// 裁减
    /// </summary>
    /// <param name="samples">裁剪sample</param>
    /// <returns></returns>
    private static float[] Trim(float[] samples, float min)
    {
        // Scans from the front for the first sample whose magnitude exceeds min and drops
        // everything before it, then scans from the back the same way. Example with min 0: [0, 0,
        // 0.5, -0.2, 0] becomes [0.5, -0.2]. An all-zero input ends empty, because the first loop
        // runs to Count and the second loop sees no elements.
        samplesList.Clear();
        samplesList.AddRange(samples);
        int i = 0;
        for (; i < samplesList.Count; i++)
        {
            if (Mathf.Abs(samples[i]) > min)
            {
                break;
            }
        }
        samplesList.RemoveRange(0, i);
        i = samplesList.Count - 1;
        for (; i >= 0; i--)
        {
            if (Mathf.Abs(samplesList[i]) > min)
            {
                break;
            }
        }
        // i is the last index to keep, so removing from i + 1 to the end keeps elements 0..i; with
        // an empty list i is -1 and nothing is removed.
        samplesList.RemoveRange(i + 1, samplesList.Count - i - 1);
        return samplesList.ToArray();
    }

    /// <summary>
    /// 转pcm
    /// </summary>
    /// <param name="clip"></param>
    /// <returns></returns>
    public static byte[] ConvertAudioClipToPCM16(AudioClip clip)
    {
        if (clip == null)
            return null;

        // clip.samples counts frames per channel, so interleaved data needs samples × channels
        // floats.
        float[] samples = new float[clip.samples * clip.channels];

        clip.GetData(samples, 0);
        // With min 0, only exact zeros at either end are dropped.
        samples = Trim(samples, 0);
        short[] intData = new short[samples.Length];

        for (int i = 0; i < samples.Length; i++)
        {
            float fdata = samples[i];
            // Scales the range [-1, 1] to the short range; 0.5 becomes 16383 because the fraction
            // is truncated toward zero.
            intData[i] = (short)(fdata * short.MaxValue);
        }

        byte[] bytesData = new byte[intData.Length * 2];

        // Copies the shorts in host byte order, two bytes per sample.
        System.Buffer.BlockCopy(intData, 0, bytesData, 0, bytesData.Length);
        return bytesData;
    }
}
