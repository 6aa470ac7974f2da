// Stand-in for the Unity UI Extensions library (UnityEngine.UI.Extensions): UIGradient, the effect
// that tints a UI graphic with a gradient. Only the gradient is kept; nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(RectTransform))]
    public class UIGradient : MonoBehaviour
    {
        public Gradient EffectGradient { get; set; } = new Gradient();
    }
}
