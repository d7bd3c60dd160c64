// Stand-in for TextMeshPro (TMPro): texts and the input field, without rendering.
using UnityEngine;
using UnityEngine.EventSystems;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Behaviour
    {
        public string text = "";
        public int characterLimit;
        int focusFrame = int.MaxValue;

        // As in Unity, the field has the focus from the frame after ActivateInputField.
        public bool isFocused => EventSystem.current.currentSelectedGameObject == gameObject && Time.frameCount >= focusFrame;

        public void Select() => EventSystem.current.SetSelectedGameObject(gameObject);

        public void ActivateInputField() => focusFrame = Time.frameCount + 1;

        // The host puts typed text in the field, cut at the character limit.
        internal void Type(string typed) => text = characterLimit > 0 && typed.Length > characterLimit ? typed.Substring(0, characterLimit) : typed;
    }
}
