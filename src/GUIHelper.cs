/*
 * Lets callers pass a GameObject, or a name, and read or set text, colors, textures, materials,
 * sizes, slider values and visibility without fetching components themselves. Most methods do
 * nothing, or return an empty or zero result, when the object or the component they need is
 * missing. Child lookups come in two kinds: direct children through the Transform, and
 * whole-subtree searches that include inactive objects. The size helpers chain together:
 * GetSizesFromGameObject prefers a RectTransform size and falls back to renderer bounds, while
 * CalculateAndSetGameObjectSizes pads a size and writes it back to the RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIHelper : Singleton<GUIHelper> 
{
    /// <summary>
    /// Chooses which component GetTextFromGameObject reads: a Text or an InputField on the object
    /// or one of its descendants.
    /// </summary>
    public enum ComponentMode
    {
        Text,
        InputField
    }
    
    public string GetTextFromGameObject(string gameObjectName, ComponentMode componentMode = ComponentMode.Text)
    {
        // GameObject.Find only finds active objects, so an inactive or unknown name yields an
        // empty string.
        GameObject go = GameObject.Find(gameObjectName);
        return GetTextFromGameObject(go, componentMode);
    }
    
    public string GetTextFromGameObject(GameObject gameObject, ComponentMode componentMode = ComponentMode.Text)
    {
        string resultText = string.Empty;

        if (gameObject != null)
        {
            switch (componentMode)
            {
                case ComponentMode.Text:
                    // GetComponentInChildren checks the object itself before its descendants and
                    // takes the first hit.
                    Text text = gameObject.GetComponentInChildren<Text>();
                    if (text != null)
                    {
                        resultText = text.text;
                    }
                    break;
                case ComponentMode.InputField:    
                    InputField inputText = gameObject.GetComponentInChildren<InputField>();
                    if (inputText != null)
                    {
                        resultText = inputText.text;
                    }
                    break;
            }    
        }
 
        return resultText;
    }
    
    /// <summary>
    /// Searches only direct children and returns the first one whose name matches exactly, or null
    /// if none does.
    /// </summary>
    public GameObject GetChildFromGameObject(GameObject gameObject, string searchName)
    {
        GameObject result = null;
        
        System.Collections.Generic.List<GameObject> children = GetChildsFromGameObject(gameObject);

        if (children.Count > 0)
        {
            foreach (GameObject child in children)
            {
                if (child.name.Equals(searchName))
                {
                    result = child;
                    break;
                }
            }
        }

        return result;
    }
    
    public System.Collections.Generic.List<GameObject> GetChildsFromGameObject(GameObject gameObject)
    {
        // Lists direct children in transform order; a null object gives an empty list, which the
        // callers above rely on instead of a null check.
        System.Collections.Generic.List<GameObject> childs = new System.Collections.Generic.List<GameObject>();

        if (gameObject != null)
        {
            int children = gameObject.transform.childCount;

            for (int i = 0; i < children; ++i)
            {
                Transform childTransform = gameObject.transform.GetChild(i);
                GameObject childGameObject = childTransform.gameObject;
                childs.Add(childGameObject);
            }
        }
    
        return childs;
    }
    
    /// <summary>
    /// Takes the width and height maxima separately, so the result can combine the widest child
    /// with a different, tallest child; no children gives (0, 0).
    /// </summary>
    public Vector2 GetMaxChildSizesFromGameObject(GameObject gameObject)
    {
        Vector2 result = new Vector2();
        
        System.Collections.Generic.List<GameObject> children = GetChildsFromGameObject(gameObject);
        foreach (GameObject child in children)
        {
            Vector2 sizes = GetSizesFromGameObject(child);

            result.x = Mathf.Max(result.x, sizes.x);
            result.y = Mathf.Max(result.y, sizes.y);
        }

        return result;
    }
    
    public Vector2 GetSizesFromGameObject(GameObject gameObject)
    {
        Vector2 sizes = Vector2.zero;
        
        if (gameObject != null)
        {
            RectTransform rt = gameObject.GetComponent<RectTransform>();
            sizes = GetSizesFromRectTransform(rt);

            // A zero sizeDelta triggers the renderer fallback just as a missing RectTransform
            // does.
            if (sizes == Vector2.zero)
            {
                Renderer renderer = gameObject.GetComponent<Renderer>();
                sizes = GetSizesFromRenderer(renderer);
            }
        }

        return sizes;
    }

    public Vector2 GetSizesFromRectTransform(RectTransform rectTransform)
    {
        Vector2 sizes = Vector2.zero;

        if (rectTransform != null)
        {
            sizes.x = rectTransform.sizeDelta.x;
            sizes.y = rectTransform.sizeDelta.y;
        }

        return sizes;
    }
    
    public void SetSizesToRectTransform(GameObject gameObject, Vector2 sizes)
    {
        if (gameObject != null)
        {
            RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                rectTransform.sizeDelta = sizes;
            }
        }
    }
    
    public Vector2 GetSizesFromRenderer(Renderer renderer)
    {
        Vector2 sizes = Vector2.zero;
        
        if (renderer != null)
        {
            // Renderer bounds are a world-space box. Width is its largest side, and height is the
            // larger of min(x, z) and min(y, z), so bounds (4, 2, 3) give width 4 and height
            // max(3, 2) = 3.
            sizes.x = Mathf.Max(new[] { renderer.bounds.size.x, renderer.bounds.size.y, renderer.bounds.size.z });
            sizes.y = Mathf.Max(Mathf.Min(renderer.bounds.size.x, renderer.bounds.size.z), Mathf.Min(renderer.bounds.size.y, renderer.bounds.size.z));
        }
     
        return sizes;
    }
    
    public GameObject GetParentFromGameObject(GameObject gameObject)
    {
        GameObject goParent = null;

        if (gameObject != null)
        {
            Transform parentTransform = gameObject.transform.parent;
            if (parentTransform != null)
            {
                goParent = parentTransform.gameObject;
            }
        }

        return goParent;
    }
    
    public Material GetMaterialFromGameObject(GameObject gameObject)
    {
        Material material = null;
        
        if (gameObject != null)
        {
            Renderer rend = gameObject.GetComponentInChildren<Renderer>();

            if (rend != null)
            {
                // Renderer.material gives this renderer its own material instance, copying the
                // shared one on first access. Changes made through it here and in the material
                // setters below therefore don't reach other renderers.
                material = rend.material;
            }
        }

        return material;
    }

    public void SetBtnActivated(GameObject gameObject, bool state)
    {
        if (gameObject != null)
        {
            // Only the first InputItem found on the object or its descendants is changed.
            InputItem input = gameObject.GetComponentInChildren<InputItem>();
                
            if (input != null)
            {
                input.IsActivated = state;
            }
        }
    }
    
    public void SetColorToImageGameObject(GameObject gameObject, Color newColor)
    {
        if (gameObject != null)
        {
            // Unlike SetColorToRawImageGameObject, this searches the descendants as well as the
            // object itself.
            RawImage image = gameObject.GetComponentInChildren<RawImage>();
            
            if (image != null)
            {
                image.color = newColor;
            }
        }
    }
    
    public void SetColorToTextGameObject(GameObject gameObject, Color newColor)
    {
        if (gameObject != null)
        {
            Text text = gameObject.GetComponentInChildren<Text>();
            
            if (text != null)
            {
                text.color = newColor;
            }
        }
    }
    
    public void SetColorToRawImageGameObject(GameObject gameObject, Color newColor)
    {
        if (gameObject != null)
        {
            // Looks only on the object itself, not on its children.
            RawImage rawImage = gameObject.GetComponent<RawImage>();
            if (rawImage != null)
            {
                rawImage.color = newColor;
            }
        }
    }
    
    public void SetColorToMaterialGameObject(GameObject gameObject, Color32 newColor)
    {
        if (gameObject != null)
        {
            Renderer rend = gameObject.GetComponentInChildren<Renderer>();
            
            if (rend != null)
            {
                // The Color32 is converted to a Color by dividing each channel by 255.
                rend.material.color = newColor;
            }
        }
    }
    
    public void SetRawImageToGameObject(GameObject gameObject, Texture newTexture)
    {
        if (gameObject != null)
        {
            RawImage rawImage = gameObject.GetComponentInChildren<RawImage>();
            
            if (rawImage != null)
            {
                rawImage.texture = newTexture;
            }
        }
    }
    
    public void SetTextToGameObject(GameObject gameObject, string newText)
    {
        if (gameObject != null)
        {
            Text text = gameObject.GetComponentInChildren<Text>();
            
            if (text != null)
            {
                text.text = newText;
            }
        }
    }
    
    public void SetTextToInputFieldGameObject(GameObject gameObject, string newText)
    {
        if (gameObject != null)
        {
            InputField text = gameObject.GetComponentInChildren<InputField>();
            
            if (text != null)
            {
                text.text = newText;
            }
        }
    }
    
    public void SetTextAlignmentToGameObject(GameObject gameObject, TextAnchor alignment)
    {
        if (gameObject != null)
        {
            Text text = gameObject.GetComponentInChildren<Text>();
            
            if (text != null)
            {
                text.alignment = alignment;
            }
        }
    }

    public void SetSliderValueToGameObject(GameObject gameObject, float newValue)
    {
        if (gameObject != null)
        {
            Slider slider = gameObject.GetComponentInChildren<Slider>();
            if (slider != null)
            {
                slider.value = newValue;
            }
        }
    }

    public void SetMaterialToGameObject(GameObject gameObject, Material material)
    {
        if (gameObject != null)
        {
            Renderer rend = gameObject.GetComponentInChildren<Renderer>();
        
            if (rend != null)
            {
                rend.material = material;
            }    
        }
    }
    
    public void SetRenderTextureToGameObject(GameObject gameObject, RenderTexture renderTexture)
    {
        if (gameObject != null)
        {
            Renderer rend = gameObject.GetComponentInChildren<Renderer>();
        
            if (rend != null)
            {
                rend.material.mainTexture = renderTexture;
            }    
        }
    }
    
    public void HideGameObject(GameObject gameObject)
    {
        if (gameObject != null)
        {
            gameObject.SetActive(false);
        }
    }
    
    public void ShowGameObject(GameObject gameObject)
    {
        if (gameObject != null)
        {
            gameObject.SetActive(true);
        }
    }
    
    public void DisableGameObject(GameObject gameObject)
    {
        if (gameObject != null)
        {
            InputItem input = gameObject.GetComponentInChildren<InputItem>();
               
            if (input != null)
            {
                input.SetInteractable(false, false);
            }
        }
    }

    public void DisableSliderFromGameObject(GameObject gameObject)
    {
        if (gameObject != null)
        {
            Slider slider = gameObject.GetComponentInChildren<Slider>();
            if (slider != null)
            {
                // Setting maxValue to 0 narrows the slider's range, and Slider clamps its value
                // into that range, so with the default minValue of 0 the value is pinned to 0.
                slider.maxValue = 0;
            }
        }
    }
    
    public bool IsPlayerGameObjectShown(GameObject gameObject)
    {
        bool isActive = false;
        
        if (gameObject != null)
        {
            // activeSelf ignores parents, so an object under an inactive parent still counts as
            // shown.
            if (gameObject.activeSelf)
            {
                isActive = true;
            }       
        }

        return isActive;
    }

    public GameObject FindInactiveObject(GameObject parent, string name, bool recursive = false)
    {
        // Passing true includes inactive objects; the array holds the whole subtree with parent
        // first, so parent must not be null.
        Component[] comps = parent.GetComponentsInChildren(typeof(Transform), true);

        foreach (Component Comp in comps)
        {
            if (Comp.name == name)
            {
                return Comp.gameObject;
            }
            else if (recursive)
            {
                if (Comp.gameObject != parent)
                {
                    GameObject _temp = FindInactiveObject(Comp.gameObject, name, recursive);
                    if (_temp != null)
                    {
                        return _temp;
                    }
                }
            }
        }
        return null;
    }

    public System.Collections.Generic.List<GameObject> FindInactiveObjects(GameObject parent, string name, bool recursive)
    {
        System.Collections.Generic.List<GameObject> _resultGameobject = new System.Collections.Generic.List<GameObject>();

        Component[] comps = parent.GetComponentsInChildren(typeof(Transform), true);
        foreach (Component Comp in comps)
        {
            if (Comp.name == name)
            {
                // Contains removes duplicates only among this call's own matches, and results
                // added from recursive calls are not checked. For P > A > B with B matching, a
                // recursive search from P returns B three times.
                if(!_resultGameobject.Contains(Comp.gameObject))
                {
                    _resultGameobject.Add(Comp.gameObject);
                }
            }

            if (recursive)
            {
                if (Comp.gameObject != parent)
                {
                    _resultGameobject.AddRange(FindInactiveObjects(Comp.gameObject, name, recursive));
                }
            }
        }

        return _resultGameobject;
    }

    public void SwitchMpmpVrSetup(GameObject gameObject, monoflow.VRVideoMode mode)
    {
        if (gameObject != null)
        {
            // Uses GetComponent, so the setup component must sit on this object, not on a child.
            monoflow.MPMP_VR_Setup mpmpVrSetup = gameObject.GetComponent<monoflow.MPMP_VR_Setup>();
            if (mpmpVrSetup != null)
            {
                mpmpVrSetup.UpdateVideoMode(mode);
            }
        }
    }

    public void ResetCameraViewportRect(GameObject cameraGameObject)
    {
        if (cameraGameObject != null)
        {
            Camera cam = cameraGameObject.GetComponent<Camera>();

            if (cam != null)
            {
                // The normalized viewport (0, 0, 1, 1) makes the camera draw to the whole screen
                // again.
                cam.rect = new Rect(0, 0, 1, 1);
            }
        }
    }
    
    /// <summary>
    /// Estimates the pixel size of a Text's string from its font's glyph data. Every character's
    /// width is summed as if on one line, so wrapping and line breaks never add height, and empty
    /// text gives zero.
    /// </summary>
    public Vector2 GetTextSizes(GameObject textGameObject) {
        Vector2 returnSizes = Vector2.zero;
        if(textGameObject == null) return returnSizes;

        Text textComponent = textGameObject.GetComponent<Text>();
        
        if (textComponent != null)
        {
            var font = textComponent.font;
            
            foreach (char c in textComponent.text.ToCharArray())
            {
                CharacterInfo characterInfo = new CharacterInfo();
                
                font.GetCharacterInfo(c, out characterInfo, textComponent.fontSize);
                
                // When a glyph reports no advance, its width falls back to fontSize / 3 + 3 in
                // integer division, which is 11 for size 24.
                if (characterInfo.advance != 0)
                {
                    returnSizes.x += characterInfo.advance;
                } 
                else if (textComponent.fontSize != 0)
                {
                    returnSizes.x += (textComponent.fontSize / 3) + 3;   
                }
                
                // Height follows the tallest glyph so far. Otherwise, while fontSize still exceeds
                // the running height, it becomes fontSize + fontSize / 6, which is 28 for size 24
                // and then stops this branch from firing again.
                if (characterInfo.glyphHeight > returnSizes.y) {
                    returnSizes.y = characterInfo.glyphHeight;
                } 
                else if (textComponent.fontSize > returnSizes.y)
                {
                    returnSizes.y = textComponent.fontSize + (textComponent.fontSize / 6);   
                }
            }
        }
        
        return returnSizes;
    }

    public Vector2 CalculateAndSetGameObjectSizes(bool useScale, Vector2 inputSizes, GameObject gameObject)
    {
        Vector2 returnSizes = inputSizes;
        
        // A zero input is returned unchanged and leaves the RectTransform alone.
        if (inputSizes != Vector2.zero)
        {
            float uiWidth = 150f;
            float uiHeight = 150f;
                    
            // With useScale the input is a multiple of a 150-unit base; otherwise it is a raw
            // size. Both add 10 of padding, so scaled (2, 1) becomes (310, 160) and unscaled (80,
            // 20) becomes (90, 30).
            if (useScale)
            {
                uiWidth = (uiWidth * inputSizes.x) + 10;
                uiHeight = (uiHeight * inputSizes.y) + 10;  
            }
            else
            {
                uiWidth = inputSizes.x + 10;
                uiHeight = inputSizes.y + 10;
            }
            
            returnSizes.x = uiWidth;
            returnSizes.y = uiHeight;

            SetSizesToRectTransform(gameObject, returnSizes);
        }
        
        return returnSizes;
    }
}
