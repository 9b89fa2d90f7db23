/*
 * Captures the screen into a downsampled render texture, blurs it over several frames and shows it
 * through a UI Image behind a popup or in-game dialog, then undoes all of it on request. Callers
 * run PrepareToBlur to choose the ui_ or game_ parameter set, the layer array, the current layer
 * index and the target Image, then call BlurBackground. The first call hides the popup layers and
 * arms a one-frame capture on this camera, done by OnPreRender and OnPostRender.
 * PresentBlurredBackground then shows the dimmer Image, switches off the camera that carries
 * PostEffectsController and starts the ping-pong blur coroutine. UnBlurBackground re-enables that
 * camera, releases both textures, destroys the CanvasGroup on every layer and hides the dimmer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using BELNEZA.Keystone;

[RequireComponent(typeof(Camera))]
public class UIPostEffectsController : MonoBehaviour
{
    List<Image> imagesToHide;
    List<TextMeshProUGUI> textsToHide;
    List<Image> imagesFromPopup;
    List<TextMeshProUGUI> textsFromPopup;

    /// <summary>
    /// The first enabled camera carrying a PostEffectsController that is not parented under
    /// PVPChestCam(Clone); it is switched off while the blurred backdrop is shown.
    /// </summary>
    Camera superCamComponent;
    Camera uiCamComponent;
    /// <summary>
    /// Image that displays the blurred texture; PrepareToBlur can swap it, and when null it is
    /// looked up at MainUICanvas/PopupLayer/Dimmer beside the UI camera.
    /// </summary>
    Image dimmerComponent;

    GameObject uiCameraCopyObject;
    Camera uiCameraCopy;
    GameObject[] uiLayerGameObjects;

    /// <summary>
    /// Capture target and ping-pong partner of blurSecondary; it is only allocated when null, and
    /// afterwards it is released and reused rather than recreated.
    /// </summary>
    RenderTexture blurredBackground = null;
    RenderTexture blurSecondary = null;

    PostEffectsController postEffectsController;
    /// <summary>
    /// Set when InitializeBlurTexture had to enable a disabled PostEffectsController; OnPostRender
    /// or UnBlurBackground turns the controller back off and clears the flag.
    /// </summary>
    bool disablePFXControllerAfterCopy;

    /// <summary>
    /// isInGame records the mode of the last PrepareToBlur; dimWithFX and matchResult are read by
    /// GetPostMatchColor to pick one of the six dimmer colours below.
    /// </summary>
    public static bool isInGame = true;
    public static bool dimWithFX = true;
    public static HailGame.GameResults matchResult = HailGame.GameResults.DRAW;
    public Color dimmerColorWin_WithFX = new Color(1.0f, 1.0f, 1.0f, 0.65f);
    public Color dimmerColorLose_WithFX = new Color(1.0f, 1.0f, 1.0f, 0.65f);
    public Color dimmerColorDraw_WithFX = new Color(1.0f, 1.0f, 1.0f, 0.65f);
    public Color dimmerColorWin_NoFX = new Color(1.0f, 1.0f, 1.0f, 0.65f);
    public Color dimmerColorLose_NoFX = new Color(1.0f, 1.0f, 1.0f, 0.65f);
    public Color dimmerColorDraw_NoFX = new Color(1.0f, 1.0f, 1.0f, 0.65f);

    // These are the settings for the popup dialogs
    public float blurSize = 1.0f;
    /// <summary>
    /// blurSize, blurFade, blurIterations, rtDivisor and blurColor are working copies that
    /// PrepareToBlur overwrites from the ui_ or game_ set; rtDivisor also sets the capture
    /// resolution.
    /// </summary>
    public float blurFade = 0.5f;
    public int blurIterations = 4;
    public int rtDivisor = 4;
    public Color blurColor = Color.white;

    [Range(.25f, 5.5f)] public float ui_blurSize = 3.0f;
    [Range(0.0f, 1.0f)] public float ui_blurFade = 0.5f;
    [Range(1, 8)] public int ui_blurIterations = 4;
    [Range(1, 4)] public int ui_rtDivisor = 4;
    // These are the in-game settings, for (mostly) dimming the background of unlock chests
    [Range(.25f, 5.5f)] public float game_blurSize = 2.0f;
    [Range(0.0f, 1.0f)] public float game_blurFade = 1.0f;
    [Range(1, 8)] public int game_blurIterations = 2;
    [Range(1, 4)] public int game_rtDivisor = 2;

    static UIPostEffectsController instance;

    public static UIPostEffectsController Instance { get { return instance; } }
    public bool BlurIsOn { get { return blurIsOn; } }

    public bool Blur = false;
    public bool UnBlur = false;

    /// <summary>
    /// True from the first BlurBackground call until UnBlurBackground; a further BlurBackground
    /// while true only re-applies the finished backdrop.
    /// </summary>
    bool blurIsOn = false;

    /// <summary>
    /// Armed by BlurBackground and consumed by the next OnPreRender/OnPostRender pair, so exactly
    /// one frame is redirected into blurredBackground.
    /// </summary>
    bool captureFrame;

    /// <summary>
    /// One instance is reused for every yield in both coroutines.
    /// </summary>
    WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

    int rtW;
    int rtH;
    RenderTextureFormat rtFormat;

    Shader pfxShader;
    Shader dimmerShader;
    Material pfxMaterial;
    Material dimmerMaterial;
    Image loadingLayerImage;
    /// <summary>
    /// Layers at or above this index form the popup, hidden during the capture; layers below it are
    /// hidden once the backdrop covers them.
    /// </summary>
    int uiCurrentLayerIndex = -1;

    /// <summary>
    /// Runs once; blurredBackground is allocated here from the inspector value of rtDivisor, before
    /// any PrepareToBlur, and the dimmer material is a copy of the Image's material with its shader
    /// replaced, so the original material is not altered.
    /// </summary>
    void Start()
    {
        uiCamComponent = GetComponent<Camera>();
        instance = this;// were only using one of these, the default layer

        pfxShader = Shader.Find("BELNEZA/BELNEZA_PostEffectsBg");
        if ( pfxShader == null )
            Debug.LogError( "Could not find shader" );
        else
            pfxMaterial = new Material( pfxShader );

        dimmerShader = Shader.Find("BELNEZA/UI/NoBlend");
        if ( dimmerShader == null )
            Debug.LogError( "Could not find shader" );

        GameObject go = Utils.FindGameObject("LoadingLayer", transform.parent.gameObject, true, false);
        if ( go != null )
        {
            loadingLayerImage = go.GetComponent<Image>();
        }

        CreateBlurredBackgroundTexture();

        if ( uiCamComponent == null )
            uiCamComponent = FindUICam();

        if ( dimmerComponent == null )
            dimmerComponent = FindDimmer();

        if ( superCamComponent == null )
            superCamComponent = FindSuperCam();

        if ( ( dimmerMaterial == null ) &&
            ( dimmerComponent != null ) )
        {
            dimmerMaterial = new Material( dimmerComponent.material );
            dimmerMaterial.name = "Blurred BG Material";
            dimmerMaterial.shader = dimmerShader;
        }
    }

    /// <summary>
    /// Chooses by dimWithFX first, then by matchResult; any result other than PLAYER_WIN or
    /// OPPONENT_WIN, including the DRAW default, gets the draw colour.
    /// </summary>
    public Color GetPostMatchColor()
    {
        if ( dimWithFX )
        {
            if ( matchResult == HailGame.GameResults.PLAYER_WIN )
                return dimmerColorWin_WithFX;
            else if ( matchResult == HailGame.GameResults.OPPONENT_WIN )
                return dimmerColorLose_WithFX;
            else
                return dimmerColorDraw_WithFX;
        }
        else
        {
            if ( matchResult == HailGame.GameResults.PLAYER_WIN )
                return dimmerColorWin_NoFX;
            else if ( matchResult == HailGame.GameResults.OPPONENT_WIN )
                return dimmerColorLose_NoFX;
            else
                return dimmerColorDraw_NoFX;
        }
    }

    /// <summary>
    /// Must run before BlurBackground so the working blur values, layer list and target Image are
    /// in place; it starts no blur itself.
    /// </summary>
    public void PrepareToBlur( GameObject[] layers, int currentLayer, Image targetImage, bool inGame = false )
    {
        isInGame = inGame;
        if ( inGame )
        {
            // these shouldn't be serialized in the editor because they're overridden here
            blurSize = game_blurSize;
            blurIterations = game_blurIterations;
            rtDivisor = game_rtDivisor;
            blurColor = GetPostMatchColor();
            // The chosen colour's alpha becomes the total fade and is spread over the passes:
            // alpha 0.65 with 2 game iterations gives blurColor.a = 1 - 0.35/2 = 0.825.
            blurFade = blurColor.a;
            blurColor.a = 1.0f - ( 1.0f - blurFade ) / blurIterations;
        }
        else
        {
            blurSize = ui_blurSize;
            blurFade = ui_blurFade;
            blurIterations = ui_blurIterations;
            rtDivisor = ui_rtDivisor;
            blurColor = new Color( 1, 1, 1, blurFade );
            // With the ui defaults (fade 0.5, 4 iterations) each pass uses alpha 1 - 0.5/4 =
            // 0.875.
            blurColor.a = 1.0f - ( 1.0f - blurFade ) / blurIterations;
        }

        uiLayerGameObjects = layers;
        uiCurrentLayerIndex = currentLayer;

        if ( targetImage != null )
        {
            // A different Image that was acting as the dimmer is deactivated, so only the new
            // target can show the backdrop.
            if ( dimmerComponent != null
                && dimmerComponent != targetImage )
            {
                dimmerComponent.gameObject.SetActive( false );
            }

            dimmerComponent = targetImage;
        }
    }

    /// <summary>
    /// Fades a layer out without deactivating it: a CanvasGroup, added if absent, gets alpha 0 and
    /// stops blocking raycasts, while the GameObject stays active.
    /// </summary>
    void HideLayer( GameObject go )
    {
        if ( go != null )
        {
            CanvasGroup cg = go.GetComponent<CanvasGroup>();
            if ( cg == null )
                cg = go.AddComponent<CanvasGroup>();

            if ( cg != null )
            {
                cg.alpha = 0.0f;
                cg.blocksRaycasts = false;
                cg.ignoreParentGroups = false;
                cg.interactable = true;
            }
        }
    }

    /// <summary>
    /// Undoes HideLayer by destroying the CanvasGroup, including one the layer already had before
    /// HideLayer ran.
    /// </summary>
    void ShowLayer( GameObject go )
    {
        if ( go != null )
        {
            CanvasGroup cg = go.GetComponent<CanvasGroup>();
            if ( cg != null )
                Destroy( cg );
        }
    }

    /// <summary>
    /// Hides the popup: every layer from the current index to the end of the array.
    /// </summary>
    void HideCurrentLayer()
    {
        if ( uiLayerGameObjects == null )
            return;

        for ( int i = uiCurrentLayerIndex; i < uiLayerGameObjects.Length; i++ )
        {
            HideLayer( uiLayerGameObjects[i] );
        }
    }

    void ShowCurrentLayer()
    {
        if ( uiLayerGameObjects == null )
            return;

        for ( int i = uiCurrentLayerIndex; i < uiLayerGameObjects.Length; i++ )
        {
            ShowLayer( uiLayerGameObjects[i] );
        }
    }

    /// <summary>
    /// Hides only the layers below the current index, which the blurred backdrop replaces.
    /// </summary>
    void HideBackLayers()
    {
        if ( uiLayerGameObjects == null )
            return;

        for ( int i = 0; i < uiCurrentLayerIndex; i++ )
        {
            HideLayer( uiLayerGameObjects[i] );
        }
    }

    void ShowAllLayers()
    {
        if ( uiLayerGameObjects == null )
            return;

        for ( int i = 0; i < uiLayerGameObjects.Length; i++ )
        {
            ShowLayer( uiLayerGameObjects[i] );
        }
    }

    /// <summary>
    /// Integer division: a 1920x1080 screen with rtDivisor 4 gives 480x270. The texture itself is
    /// only allocated when the field is null; later calls only recompute rtW and rtH.
    /// </summary>
    void CreateBlurredBackgroundTexture()
    {
        // Calculate downsampled rtSize.
        rtW = Screen.width / rtDivisor;
        rtH = Screen.height / rtDivisor;

        rtFormat = RenderTextureFormat.Default;

        if ( blurredBackground == null )
        {
            blurredBackground = new RenderTexture( rtW, rtH, 24, rtFormat );
        }

        if ( blurredBackground == null )
        {
            rtDivisor *= 2;
            rtW = Screen.width / rtDivisor;
            rtH = Screen.height / rtDivisor;

            blurredBackground = new RenderTexture( rtW, rtH, 24, rtFormat );
        }
    }

    public void BlurBackground()
    {
        // First call: the popup layers are hidden so the capture shows only what lies behind them,
        // and the capture is armed; the backdrop appears later, from OnPostRender.
        if ( !blurIsOn )
        {
            if ( postEffectsController == null )
                postEffectsController = FindPostEffectsController();

            CreateBlurredBackgroundTexture();

            if ( uiCamComponent == null )
                uiCamComponent = FindUICam();

            if ( dimmerComponent == null )
                dimmerComponent = FindDimmer();

            if ( dimmerComponent != null )
                dimmerComponent.gameObject.SetActive( false );

            HideCurrentLayer();

            // StartCoroutine runs InitializeBlurTexture up to its first yield immediately, so the
            // copy into blurredBackground is requested before captureFrame is armed.
            StartCoroutine( InitializeBlurTexture() );
            captureFrame = true;
            // Paused here and resumed only in UnBlurBackground.
            RenderGlobals.PauseHudOptimizations( true );
        }
        else if ( !captureFrame )
        {
            // show the layers behind the blur layer
            HideBackLayers();
            // show the blur layer
            ShowCurrentLayer();

            // Later call after the capture has finished: the existing texture is put back on the
            // dimmer, as PresentBlurredBackground does, without capturing again. While a capture
            // is still pending nothing happens.
            if ( dimmerComponent != null )
            {
                if ( dimmerMaterial == null )
                {
                    dimmerMaterial = new Material( dimmerComponent.material );
                    dimmerMaterial.name = "Blurred BG Material";
                    dimmerMaterial.shader = dimmerShader;
                }
                dimmerMaterial.SetTexture( "_MainTex", blurredBackground );
                dimmerComponent.material = dimmerMaterial;
                dimmerComponent.color = Color.white;
                dimmerComponent.gameObject.SetActive( true );
            }
        }
        // Set on every path, so a call during a pending capture changes nothing else.
        blurIsOn = true;
    }

    public void UnBlurBackground()
    {
        if ( blurIsOn )
        {
            // A capture that has not rendered yet is dropped, so it cannot re-show the backdrop.
            captureFrame = false;
            // Turns off a PostEffectsController that InitializeBlurTexture enabled but whose
            // capture never reached OnPostRender.
            if ( disablePFXControllerAfterCopy )
                postEffectsController.enabled = false;
            disablePFXControllerAfterCopy = false;

            EnableSuperCam( true );
            // Release frees the GPU memory but keeps both texture objects for the next blur; only
            // OnDestroy destroys them.
            ReleaseBlurredBackground();
            ShowAllLayers();

            if ( dimmerComponent == null )
                dimmerComponent = FindDimmer();

            if ( dimmerComponent != null )
            {
                // A null material returns the Image to its default material before it is hidden.
                dimmerComponent.material = null;
                dimmerComponent.gameObject.SetActive( false );
            }

            RenderGlobals.PauseHudOptimizations( false );
        }
        // Cleared even when no blur was on, so extra calls only reset the flag.
        blurIsOn = false;
    }

    /// <summary>
    /// Unity calls this just before this camera renders; for the armed frame the UI camera draws
    /// into blurredBackground instead of the screen.
    /// </summary>
    void OnPreRender()
    {
        if ( captureFrame )
        {
            uiCamComponent.targetTexture = blurredBackground;
        }
    }

    void OnPostRender()
    {
        if ( captureFrame )
        {
            uiCamComponent.targetTexture = null;
            // The redirected frame never reached the screen, so it is copied there to keep that
            // frame visible before the backdrop takes over.
            Graphics.Blit( blurredBackground, null as RenderTexture );
            // Cleared before PresentBlurredBackground so the following frames render to the screen
            // again.
            captureFrame = false;
            PresentBlurredBackground();

            if ( disablePFXControllerAfterCopy )
                postEffectsController.enabled = false;

            disablePFXControllerAfterCopy = false;
        }
    }

    /// <summary>
    /// Runs once per capture from OnPostRender: the raw capture goes on the dimmer, the popup is
    /// shown again, the covered layers are hidden, and blurring starts on the captured texture.
    /// </summary>
    void PresentBlurredBackground()
    {
        if ( dimmerComponent != null )
        {
            if ( dimmerMaterial == null )
            {
                dimmerMaterial = new Material( dimmerComponent.material );
                dimmerMaterial.name = "Blurred BG Material";
                dimmerMaterial.shader = dimmerShader;
            }
            dimmerMaterial.SetTexture( "_MainTex", blurredBackground );
            dimmerComponent.material = dimmerMaterial;
            dimmerComponent.color = Color.white;
            dimmerComponent.gameObject.SetActive( true );
        }

        ShowCurrentLayer();
        EnableSuperCam( false );// The background must not be affected by other post effects.
        HideBackLayers();

        StartCoroutine( IterativelyBlurBackground() );
    }

    IEnumerator InitializeBlurTexture()
    {
        if ( postEffectsController != null )
        {
            // The copy into blurredBackground is left to the post-effects controller; if that
            // controller is disabled it is enabled here, and disablePFXControllerAfterCopy
            // restores it after the capture.
            postEffectsController.CopyToRenderTexture( blurredBackground );

            // Sometimes super camera is disabled.
            if ( !postEffectsController.enabled )
            {
                postEffectsController.enabled = true;
                disablePFXControllerAfterCopy = true;
            }
        }
        else
        { // Only clear
            blurredBackground.Create();
        }

        // Yields once per frame until the texture reports that its GPU resource exists.
        while ( !blurredBackground.IsCreated() )
        {
            yield return waitForEndOfFrame;
        }
    }

    /// <summary>
    /// Waits one frame, then runs blurIterations passes of pfxMaterial pass 1, one per frame, and
    /// points the dimmer at the newest result after each pass.
    /// </summary>
    IEnumerator IterativelyBlurBackground()
    {
        yield return waitForEndOfFrame;

        // The radius scales with the downsampling: blurSize 3 with rtDivisor 4 gives 3 * 0.6 * (4
        // / 8) = 0.9 for pass 0, then 1.9, 2.9 and 3.9 as i is added.
        float widthMod = rtDivisor / 8.0f;

        float adjustedBlurSize = ( blurSize * 0.6f );

        // Ping-pong target. It is reused across blurs and only replaced when the size changes.
        if ( blurSecondary != null
            && ( blurSecondary.width != rtW || blurSecondary.height != rtH ) )
        {
            blurSecondary.Release();
            Destroy( blurSecondary );
            blurSecondary = null;
        }
        if ( blurSecondary == null )
            blurSecondary = new RenderTexture( rtW, rtH, 24, rtFormat );
        RenderTexture secondary = blurSecondary;
        secondary.filterMode = FilterMode.Bilinear;//iPhone 4 Bad Texure - Fixed.

        for ( int i = 0; i < blurIterations; ++i )
        {
            pfxMaterial.SetFloat( "_BlurSize", adjustedBlurSize * widthMod + ( i * 1.0f ) ); // Artificial edge cause in i == 0 blur.
            pfxMaterial.SetVector( "_BlurDirection", new Vector4( 1.0f, 1.0f, 0.0f, 0.0f ) );
            pfxMaterial.SetColor( "_BlurColor", blurColor );

            int pass = 1;

            // Even passes read blurredBackground and odd passes write back to it; with an even
            // count the final image ends in blurredBackground, with an odd count in blurSecondary,
            // so the dimmer is retargeted on every pass.
            if ( i % 2 == 0 )
            {
                Graphics.Blit( blurredBackground, secondary, pfxMaterial, pass );
                dimmerMaterial.SetTexture( "_MainTex", secondary );
                dimmerComponent.canvasRenderer.SetMaterial( dimmerMaterial, secondary );
            }
            else
            {
                Graphics.Blit( secondary, blurredBackground, pfxMaterial, pass );
                dimmerMaterial.SetTexture( "_MainTex", blurredBackground );
                dimmerComponent.canvasRenderer.SetMaterial( dimmerMaterial, blurredBackground );
            }

            yield return waitForEndOfFrame;
        }
    }

    void ReleaseBlurredBackground()
    {
        if ( blurredBackground != null )
        {
            blurredBackground.Release();
        }
        if ( blurSecondary != null )
        {
            blurSecondary.Release();
        }
    }
    
    void OnDestroy()
    {
        // Both textures are destroyed as well as released here, since ReleaseBlurredBackground
        // only frees their GPU memory.
        if ( blurSecondary != null )
        {
            blurSecondary.Release();
            Destroy( blurSecondary );
        }
        blurSecondary = null;
        if ( blurredBackground != null )
        {
            blurredBackground.Release();
            Destroy( blurredBackground );// Particularly because CreateBlurredBackgroundTexture() use ourself's texture. Otherwise leaks.
        }
        blurredBackground = null;
    }
    
    /// <summary>
    /// Looks up MainUICanvas/PopupLayer/Dimmer under the UI camera's parent and returns its Image.
    /// </summary>
    Image FindDimmer()
    {
        if ( uiCamComponent == null )
            uiCamComponent = FindUICam();

        if ( uiCamComponent != null )
        {
            Transform trans = uiCamComponent.transform.parent.Find( "MainUICanvas/PopupLayer/Dimmer" );
            return trans.GetComponent<Image>();
        }
        return null;
    }

    PostEffectsController FindPostEffectsController()
    {
        if ( superCamComponent == null )
            superCamComponent = FindSuperCam();

        if ( superCamComponent != null )
        {
            return superCamComponent.GetComponent<PostEffectsController>();
        }
        return null;
    }

    /// <summary>
    /// Returns the first camera in Camera.allCameras that has a PostEffectsController and is not
    /// parented under PVPChestCam(Clone), or null. The result is cached in superCamComponent, which
    /// matters because a disabled camera is not listed in Camera.allCameras and could not be found
    /// again to re-enable it.
    /// </summary>
    Camera FindSuperCam()
    {
        Camera[] cameras = Camera.allCameras;
        foreach ( Camera cam in cameras )
        {
            if ( ( bool )cam.gameObject.GetComponent<PostEffectsController>() )
            {
                // ignore the player chest cam as a result of the blur that's happening behind it
                if ( cam.transform.parent != null
                    && cam.transform.parent.name.Equals( "PVPChestCam(Clone)" ) )
                {
                    continue;
                }
                return cam;
            }
        }
        return null;
    }

    void EnableSuperCam( bool enable )
    {
        if ( superCamComponent == null )
            superCamComponent = FindSuperCam();

        if ( superCamComponent != null )
        {
            superCamComponent.enabled = enable;
        }
    }
    
    /// <summary>
    /// Prefers a Camera on this object's parent; otherwise returns the first enabled camera
    /// carrying this component, skipping one under PVPChestCam(Clone).
    /// </summary>
    Camera FindUICam()
    {
        Camera cam = null;
        if ( transform.parent != null )
            cam = transform.parent.GetComponent<Camera>();
        if ( cam == null )
        {
            Camera[] cameras = Camera.allCameras;
            foreach ( Camera c in cameras )
            {
                if ( ( bool )c.gameObject.GetComponent<UIPostEffectsController>() )
                {
                    // ignore the player chest cam as a result of the blur that's happening behind it
                    if ( c.transform.parent != null
                        && c.transform.parent.name.Equals( "PVPChestCam(Clone)" ) )
                    {
                        continue;
                    }
                    return c;
                }
            }
        }
        return cam;
    }

    /// <summary>
    /// true makes the UI camera clear to transparent black; false makes it clear depth only,
    /// keeping what earlier cameras drew.
    /// </summary>
    void SetupUICam( bool setup )
    {
        if ( uiCamComponent == null )
            uiCamComponent = FindUICam();

        if ( setup )
        {
            uiCamComponent.clearFlags = CameraClearFlags.SolidColor;
            uiCamComponent.backgroundColor = new Color( 0, 0, 0, 0 );
        }
        else
        {
            uiCamComponent.clearFlags = CameraClearFlags.Depth;
        }
    }
}
