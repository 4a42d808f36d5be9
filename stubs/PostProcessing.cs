// Stand-in for Unity's post-processing stack (UnityEngine.Rendering.PostProcessing): the colour grading
// settings, each with its value and override state. Nothing is rendered.
namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;
    }

    public class ColorGrading
    {
        public ParameterOverride<float> saturation = new ParameterOverride<float>();
        public ParameterOverride<float> contrast = new ParameterOverride<float>();
        /// <summary>
        /// These start at zero here; Unity's lift, gamma and gain start at (1, 1, 1, 0).
        /// </summary>
        public ParameterOverride<Vector4> lift = new ParameterOverride<Vector4>();
        public ParameterOverride<Vector4> gamma = new ParameterOverride<Vector4>();
        public ParameterOverride<Vector4> gain = new ParameterOverride<Vector4>();
    }
}
