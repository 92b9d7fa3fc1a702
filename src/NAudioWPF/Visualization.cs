using System;
using NAudio.Dsp;

using DorbeVan.Plugin.Loader;

namespace DorbeVan.Manager.NAudioWPF
{
    /// <summary>
    /// One FFT of the samples an audio input played or captured.
    /// </summary>
    public class FftEventArgs : EventArgs
    {
        public Complex[] Result { get; private set; }

        public FftEventArgs(Complex[] result)
        {
            Result = result;
        }
    }

    /// <summary>
    /// The lowest and highest sample of a block of samples.
    /// </summary>
    public class MaxSampleEventArgs : EventArgs
    {
        public float MinSample { get; private set; }
        public float MaxSample { get; private set; }

        public MaxSampleEventArgs(float minValue, float maxValue)
        {
            MinSample = minValue;
            MaxSample = maxValue;
        }
    }

    /// <summary>
    /// A view of the sound that the audio document shows: Content is the WPF element it draws on.
    /// </summary>
    public interface IVisualizationPlugin
    {
        string Name { get; }
        object Content { get; }

        void OnMaxCalculated(float min, float max);
        void OnFftCalculated(Complex[] result);
    }

    /// <summary>
    /// Loads the visualizations from the Plugins folder as the plugin loaders do.
    /// </summary>
    public class LoadVisualization : PluginLoader<IVisualizationPlugin>
    {
        public LoadVisualization() : base(plugin => plugin.Name) { }
    }
}
