/*
 * Builds small SVM, neural-network and discriminant models by hand from fixed weights, turns each
 * into a PredictionNew through Alligator's converters, and checks the predictions against values
 * the test computes itself. Each test calls PrepareSTD before the batch calculation, then compares
 * l_erg per unknown. The discriminant tests also check l_Neighbor for the class name and l_H for
 * the per-class measures, and single predictions through predict are read from results. The Gauss
 * and Sigmoid helpers give the kernel and activation the expected values assume.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Accord.MachineLearning.VectorMachines;
using Accord.Neuro;
using Accord.Statistics.Analysis;
using Accord.Statistics.Kernels;
using Xunit;

namespace Alligator.Tests
{
    public class MachineLearningTests
    {
        /// <summary>
        /// Gaussian kernel exp(-|a - b|² / (2σ²)) summed over all spectrum points, with a the
        /// support vector and b the unknown, matching the kernel form given to the SVM as
        /// Gaussian(2).
        /// </summary>
        static double Gauss(double[] a, float[] b, double sigma)
        {
            double d = 0;
            for (int i = 0; i < a.Length; i++) d += (a[i] - b[i]) * (a[i] - b[i]);
            return Math.Exp(-d / (2 * sigma * sigma));
        }

        /// <summary>
        /// Logistic function with unit slope; the expected ANN value nests it once for the hidden
        /// layer and once for the output.
        /// </summary>
        static double Sigmoid(double x) { return 1 / (1 + Math.Exp(-x)); }

        [Fact]
        public void SvmScoresEachSpectrumAndResamplesAnotherGrid()
        {
            double[] sv0 = TestData.Points(TestData.Spectrum(1, 0.1f)), sv1 = TestData.Points(TestData.Spectrum(2, 0.1f));
            // Two support vectors taken from spectra at levels 1 and 2, weighted 1.5 and -0.5 with
            // threshold 0.2; the raw output is their weighted kernel sum plus the threshold.
            var svm = new SupportVectorMachine<IKernel>(TestData.Nw, new Gaussian(2))
            {
                SupportVectors = new[] { sv0, sv1 }, Weights = new[] { 1.5, -0.5 }, Threshold = 0.2
            };
            var model = new SVMModel
            {
                Name = "Moisture", Nw = TestData.Nw, Sw = TestData.Sw, Ew = TestData.Ew, Rf = 1, Mean = 5,
                Slope_adjustment = 2, Bias_adjustment = 0.25, Der = new int[5], svm = svm
            };
            PredictionNew p = Alligator.SVMModels2nmdl(new ObservableCollection<SVMModel> { model });
            float[] s1 = TestData.Spectrum(1.2f, 0.1f), s2 = TestData.Spectrum(1.8f, 0.1f);
            // The machine output is taken relative to Mean, then slope is applied about the mean
            // and the bias added: a raw output of 0.3 gives (0.3 + 5) * 2 - 5 + 0.25 = 5.85.
            Func<float[], double> expected = s => (1.5 * Gauss(sv0, s, 2) - 0.5 * Gauss(sv1, s, 2) + 0.2 + 5) * 2 - 5 + 0.25;

            p.PrepareSTD();
            Assert.Equal(0, p.calculateSVM(TestData.MakeSpectra(s1, s2)));
            Assert.Equal(expected(s1), p.l_erg[0][0][0], 4);
            Assert.Equal(expected(s2), p.l_erg[1][0][0], 4);

            // A single spectrum on the model's own grid gives in results[0] the same value the
            // batch run gave in l_erg.
            Assert.Equal(0, p.predict(s2, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 4));
            Assert.Equal(expected(s2), p.results[0], 4);

            // A linear spectrum on a grid twice as fine is resampled onto the model's grid first.
            float[] fine = new float[19], coarse = new float[TestData.Nw];
            for (int i = 0; i < fine.Length; i++) fine[i] = 1.2f + 0.05f * i;
            for (int i = 0; i < coarse.Length; i++) coarse[i] = 1.2f + 0.1f * i;
            // The fine spectrum spans the same ends, 1.2 to 2.1, so with ten model points every
            // second fine point falls on a model point and the resampled line equals coarse;
            // precision 3 leaves room for float rounding.
            Assert.Equal(0, p.predict(fine, 19, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 4));
            Assert.Equal(expected(coarse), p.results[0], 3);
        }

        [Fact]
        public void AnnScalesInputsRunsTheNetworkAndScalesTheOutputBack()
        {
            // Nw inputs, two hidden neurons and one output, with weights set by hand so the result
            // has a closed form.
            var network = new ActivationNetwork(TestData.Nw, 2, 1);
            for (int k = 0; k < TestData.Nw; k++)
            {
                network.Layers[0].Neurons[0].Weights[k] = 0.3;
                // Hidden neuron 1 alternates -0.2 and 0.1 across points, and its threshold 0.4
                // starts its sum.
                network.Layers[0].Neurons[1].Weights[k] = k % 2 == 0 ? -0.2 : 0.1;
            }
            network.Layers[0].Neurons[1].Threshold = 0.4;
            // The output neuron takes hidden 0 minus twice hidden 1.
            network.Layers[1].Neurons[0].Weights = new[] { 1.0, -2.0 };
            var model = new ANNModel
            {
                Name = "Oil", Nw = TestData.Nw, Sw = TestData.Sw, Ew = TestData.Ew, Rf = 1, Mean = 20, Min = 10, Max = 30,
                Slope_adjustment = 1.5, Bias_adjustment = -1, Der = new int[5], network = network,
                Minx = new double[TestData.Nw], Maxx = new double[TestData.Nw]
            };
            // Minx stays all zero and Maxx is 4 at every point, so each input reaches the network
            // as x / 4.
            for (int k = 0; k < TestData.Nw; k++) model.Maxx[k] = 4;
            PredictionNew p = Alligator.ANNModels2nmdl(new ObservableCollection<ANNModel> { model });
            float[] s1 = TestData.Spectrum(1, 0.1f), s2 = TestData.Spectrum(2, -0.1f);
            // The output in 0..1 is mapped back to Min..Max as 10 + 20 * out, then slope is
            // applied about Mean 20 and the bias added: an output of 0.5 gives 20, and 20 * 1.5 -
            // 10 - 1 = 19.
            Func<float[], double> expected = s =>
            {
                double h0 = 0, h1 = 0.4;
                for (int k = 0; k < s.Length; k++) { h0 += 0.3 * s[k] / 4; h1 += (k % 2 == 0 ? -0.2 : 0.1) * s[k] / 4; }
                double y = 10 + 20 * Sigmoid(Sigmoid(h0) - 2 * Sigmoid(h1));
                return y * 1.5 - 20 * 0.5 - 1;
            };

            p.PrepareSTD();
            Assert.Equal(0, p.calculateANN(TestData.MakeSpectra(s1, s2)));
            Assert.Equal(expected(s1), p.l_erg[0][0][0], 3);
            Assert.Equal(expected(s2), p.l_erg[1][0][0], 3);
            Assert.Equal(0, p.predict(s1, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 5));
            Assert.Equal(expected(s1), p.results[0], 3);
        }

        /// <summary>
        /// Element 0 of each entry is a class's lower limit and element 4 its upper limit at that
        /// point, so wheat is [0, 1.5] and barley [1, 2.5] everywhere. The test expects the
        /// Substitution text to name class 0 Winter-wheat and class 1 Barley. No classifier is set
        /// here; callers attach mcs or l_pca.
        /// </summary>
        static DAModel MakeDaModel(string subtype)
        {
            var bounds = new double[2][][];
            for (int c = 0; c < 2; c++)
            {
                bounds[c] = new double[TestData.Nw][];
                for (int k = 0; k < TestData.Nw; k++) bounds[c][k] = new double[] { c, 0, 0, 0, c + 1.5 };
            }
            return new DAModel
            {
                Name = "Grain", SubType = subtype, Nw = TestData.Nw, Eqa_nw = TestData.Nw, Sw = TestData.Sw, Ew = TestData.Ew,
                Rf = 1, Der = new int[5], d3array = bounds, Substitution = "Winter-wheat->0\nBarley->B->1"
            };
        }

        [Fact]
        public void DaSvmDecidesTheClassAndNamesItFromTheSubstitution()
        {
            float[] wheat = TestData.Spectrum(1, 0.1f), barley = TestData.Spectrum(2, 0.1f);
            DAModel model = MakeDaModel("SVM");
            // Only the pairwise machine Models[1][0] is filled, with barley's spectrum weighted +1
            // and wheat's -1. The test expects an unknown nearer barley to come out as class 1.
            model.mcs = new MulticlassSupportVectorMachine<Gaussian>(TestData.Nw, new Gaussian(1), 2);
            model.mcs.Models[1][0].SupportVectors = new[] { TestData.Points(barley), TestData.Points(wheat) };
            model.mcs.Models[1][0].Weights = new[] { 1.0, -1.0 };
            PredictionNew p = Alligator.DAModels2nmdl(new ObservableCollection<DAModel> { model });

            p.PrepareSTD();
            // The first unknown, at level 1.9, lies nearer barley at 2, and the second, at 1.1,
            // lies nearer wheat at 1.
            Assert.Equal(0, p.calculateDA(TestData.MakeSpectra(TestData.Spectrum(1.9f, 0.1f), TestData.Spectrum(1.1f, 0.1f))));
            Assert.Equal(1f, p.l_erg[0][0][0]);
            Assert.Equal("Barley", p.l_Neighbor[0][0][0]);
            Assert.Equal(0f, p.l_erg[1][0][0]);
            Assert.Equal("Winter-wheat", p.l_Neighbor[1][0][0]);
            // Points outside each class's bounds: 1.9 .. 3.61 lies wholly above wheat's [0, 1.5] and from
            // the sixth point on above barley's [1, 2.5].
            Assert.Equal(10f, p.l_H[0][0][0]);
            Assert.Equal(5f, p.l_H[0][0][1]);
        }

        [Fact]
        public void DaPcaTakesTheClassWithTheSmallestDistanceOverAllKeptComponents()
        {
            // Two components: a flat one and an alternating one; the classes differ only along the second.
            double[] flat = new double[TestData.Nw], alternating = new double[TestData.Nw];
            // Every entry has magnitude 1/sqrt(Nw), so each vector has norm 1, and over the ten
            // points the alternating signs cancel, so the two are orthogonal.
            for (int k = 0; k < TestData.Nw; k++)
            {
                flat[k] = 1 / Math.Sqrt(TestData.Nw);
                alternating[k] = (k % 2 == 0 ? 1 : -1) / Math.Sqrt(TestData.Nw);
            }
            // along(a, b) shifts the base spectrum a along flat and b along alternating, so its
            // scores against a class mean along(0, shift) are (a, b - shift).
            Func<double, double, float[]> along = (a, b) =>
            {
                float[] s = TestData.Spectrum(1, 0.1f);
                for (int k = 0; k < TestData.Nw; k++) s[k] += (float)(a * flat[k] + b * alternating[k]);
                return s;
            };
            DAModel model = MakeDaModel("PCA");
            model.l_pca = new List<PrincipalComponentAnalysis>();
            // Class 0 is centred at shift 0 and class 1 at shift 1, with eigenvalues 0.5 and 0.1
            // for both.
            foreach (double shift in new[] { 0.0, 1.0 })
                model.l_pca.Add(new PrincipalComponentAnalysis
                {
                    Means = TestData.Points(along(0, shift)), ComponentVectors = new[] { flat, alternating },
                    Eigenvalues = new[] { 0.5, 0.1 }, NumberOfOutputs = 2
                });
            PredictionNew p = Alligator.DAModels2nmdl(new ObservableCollection<DAModel> { model });

            p.PrepareSTD();
            // The first unknown is 4.06 from wheat and 0.06 from barley, so barley is chosen. The
            // second, along(0, 0.2), is (0.04 / 0.1) / 2 = 0.2 from wheat and (0.64 / 0.1) / 2 =
            // 3.2 from barley, so wheat is chosen.
            Assert.Equal(0, p.calculateDA(TestData.MakeSpectra(along(0.1, 0.9), along(0, 0.2))));
            // Mean of score² / eigenvalue over both components: scores (0.1, 0.9) and (0.1, -0.1).
            Assert.Equal((0.01 / 0.5 + 0.81 / 0.1) / 2, p.l_H[0][0][0], 3);
            Assert.Equal((0.01 / 0.5 + 0.01 / 0.1) / 2, p.l_H[0][0][1], 3);
            Assert.Equal(1f, p.l_erg[0][0][0]);
            Assert.Equal("Barley", p.l_Neighbor[0][0][0]);
            Assert.Equal(0f, p.l_erg[1][0][0]);
            Assert.Equal("Winter-wheat", p.l_Neighbor[1][0][0]);
        }
    }
}
