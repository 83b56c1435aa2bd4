/*****************************************************************
 * DragCursor - Custom cursor that follows the mouse
*/

using UnityEngine;

public class DragCursor : MonoBehaviour
{
    // **************************************************************
    // Public vars
    // ***********
    private static DragCursor _privateInstance = null;
    /// <summary>
    /// Looks up the first DragCursor in the scene on first access and caches it; it stays null
    /// while no DragCursor exists.
    /// </summary>
    public static DragCursor Instance
    {
        get
        {
            if (_privateInstance == null)
            {
                _privateInstance = (DragCursor)FindObjectOfType(typeof(DragCursor));
            }

            return _privateInstance;
        }
    }

    // **************************************************************
    // Private vars
    // ************
    private UISprite _mySprite;
    private Transform _myTransform;
    private Camera _uiCamera;

    // **************************************************************
    public void ClearCursor()
    {
        // Clearing also sets the player's ActiveItemIndex to -1, so the cursor image and the held
        // item are reset together.
        _mySprite.spriteName = "Trans";
        Player.Instance.ActiveItemIndex = -1;
    }

    // **************************************************************
    public void SetCursor(string spriteName)
    {
        _mySprite.spriteName = spriteName;
    }

    // **************************************************************
    void Awake()
    {
        _myTransform = transform;
        _mySprite = GetComponent<UISprite>();
        // Whether a camera draws this object's layer decides which positioning branch Update takes
        // each frame.
        _uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
    }

    // **************************************************************
    void Start()
    {
        // Start runs after Awake, so _mySprite is already assigned when ClearCursor uses it.
        ClearCursor();
    }

    // **************************************************************
    void Update()
    {
        Vector3 tempPos = Input.mousePosition;

        if (_uiCamera != null)
        {
            // Since the screen can be of different than expected size, we want to convert
            // mouse coordinates to view space, then convert that to world position.
            tempPos.x = Mathf.Clamp01(tempPos.x / Screen.width);
            // Mouse (480, 270) on a 960x540 screen gives viewport (0.5, 0.5); positions outside
            // the window clamp to the 0–1 edges.
            tempPos.y = Mathf.Clamp01(tempPos.y / Screen.height);
            _myTransform.position = _uiCamera.ViewportToWorldPoint(tempPos);

            // With an orthographic camera, local x and y are rounded to whole units, so 12.6
            // becomes 13.
            if (_uiCamera.orthographic)
            {
                Vector3 tempPosition = _myTransform.localPosition;
                tempPosition.x = Mathf.Round(tempPosition.x);
                tempPosition.y = Mathf.Round(tempPosition.y);
                _myTransform.localPosition = tempPosition;
            }
        }
        else
        {
            // With no UI camera, the screen centre becomes the origin: mouse (480, 270) on 960x540
            // gives local position (0, 0), rounded to whole pixels.
            tempPos.x -= Screen.width * 0.5f;
            tempPos.y -= Screen.height * 0.5f;
            tempPos.x = Mathf.Round(tempPos.x);
            tempPos.y = Mathf.Round(tempPos.y);
            _myTransform.localPosition = tempPos;
        }
    }
}
