/*
 * Fades a CanvasGroup. Show and Hide set a target alpha and toggle input, and Update eases toward
 * that target and snaps once within 0.01. ShowNow and HideNow jump straight there and sync the
 * target so that Update stays idle.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolTilePanel : MonoBehaviour
{

    private float alpha;

    private CanvasGroup cg;

    private float alphaSpeed = 10f;


    void Awake()
    {
        cg = transform.GetComponent<CanvasGroup>();
        alpha = cg.alpha;
    }

    void Update()
    {
        if (alpha != cg.alpha)
        {
            cg.alpha = Mathf.Lerp(cg.alpha, alpha, alphaSpeed * Time.deltaTime);
            if (Mathf.Abs(alpha - cg.alpha) <= 0.01)
            {
                cg.alpha = alpha;
            }
        }

    }

    /*================================= Tile Panel control =============================*/
    public void Show()
    {
        alpha = 1f;
        cg.blocksRaycasts = true;
        cg.interactable = true;
    }

    public void Hide()
    {
        alpha = 0f;
        cg.blocksRaycasts = false;
        cg.interactable = false;
    }

    /// <summary>
    /// Stops only raycasts; alpha and interactable keep their values.
    /// </summary>
    public void Block()
    {
        cg.blocksRaycasts = false;
    }

    public void ShowNow()
    {
        // Fetches the CanvasGroup itself, so it does not depend on Awake having run.
        cg = transform.GetComponent<CanvasGroup>();
        cg.alpha = 1f;
        cg.blocksRaycasts = true;
        cg.interactable = true;
        alpha = cg.alpha;
    }

    public void HideNow()
    {
        cg = transform.GetComponent<CanvasGroup>();
        cg.alpha = 0f;
        cg.blocksRaycasts = false;
        cg.interactable = false;
        alpha = cg.alpha;
    }
}
