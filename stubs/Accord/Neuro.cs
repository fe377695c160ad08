// Stand-in for Accord.NET (not served here): a layered feed-forward network with sigmoid neurons.
using System;

namespace Accord.Neuro
{
    [Serializable]
    public class ActivationNeuron
    {
        public double[] Weights { get; set; }
        public double Threshold { get; set; }

        public ActivationNeuron(int inputs)
        {
            // Weights and threshold start at zero in this stub, unlike Accord, whose neurons start
            // with random weights and threshold.
            Weights = new double[inputs];
        }

        /// <summary>Logistic sigmoid of the weighted inputs plus the threshold.</summary>
        public double Compute(double[] input)
        {
            double sum = Threshold;
            for (int i = 0; i < Weights.Length; i++) sum += Weights[i] * input[i];
            // The logistic sigmoid with slope 1 is fixed in this stub, unlike Accord, where the
            // network's constructor takes the activation function that its neurons use.
            return 1.0 / (1.0 + System.Math.Exp(-sum));
        }
    }

    [Serializable]
    public class ActivationLayer
    {
        public ActivationNeuron[] Neurons { get; set; }

        public ActivationLayer(int neurons, int inputs)
        {
            Neurons = new ActivationNeuron[neurons];
            for (int i = 0; i < neurons; i++) Neurons[i] = new ActivationNeuron(inputs);
        }

        public double[] Compute(double[] input)
        {
            double[] output = new double[Neurons.Length];
            for (int i = 0; i < Neurons.Length; i++) output[i] = Neurons[i].Compute(input);
            return output;
        }
    }

    /// <summary>Layers of sigmoid neurons; each layer's output feeds the next.</summary>
    [Serializable]
    public class ActivationNetwork
    {
        public int InputsCount { get; private set; }
        public ActivationLayer[] Layers { get; private set; }

        public ActivationNetwork(int inputsCount, params int[] neuronsCount)
        {
            InputsCount = inputsCount;
            Layers = new ActivationLayer[neuronsCount.Length];
            for (int i = 0; i < neuronsCount.Length; i++)
                Layers[i] = new ActivationLayer(neuronsCount[i], i == 0 ? inputsCount : neuronsCount[i - 1]);
        }

        public double[] Compute(double[] input)
        {
            double[] output = input;
            foreach (ActivationLayer layer in Layers) output = layer.Compute(output);
            return output;
        }
    }
}
