/*
 * Sets a renderer's sorting order from the world Y of a transform, so lower objects draw in front.
 * It sorts on Awake and on each enable, and every frame only while continuous, because
 * SetContinuous turns the component on or off.
 */
using UnityEngine;
using Rewired;
using MEC;
using Coroutine = MEC.Timing;


public class YSorting : MonoBehaviour
{
    #region -= VARIABLES =-
	public float offset;
	public bool continuous;

	public Transform sortingTransform;

	public bool offsetLocked;

	private Renderer spriteRenderer;
	private int originalSortingOrder;

	private float initialOffset;

    #endregion

    #region -= UNITY METHODS =-
	void Awake()
	{
		initialOffset = offset;

		// No transform supplied, use our own.
		if (sortingTransform == null) sortingTransform = gameObject.transform;

		// Regular sprite?
		spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		
		// No, check for a Renderer
		if (spriteRenderer == null) spriteRenderer = gameObject.GetComponent<Renderer>();
		
		// Setup
		originalSortingOrder = spriteRenderer.sortingOrder;
		YSort();
		SetContinuous(continuous);
	}

	void OnEnable()
	{
		YSort();
	}

    #endregion

    #region -= METHODS =-

	public void AdjustYOffset(float offsetAdjustment)
	{
		if (offsetLocked) return;
		// Adjustments are relative to the inspector offset, not cumulative.
		offset = initialOffset + offsetAdjustment;
	}

	public void SetContinuous(bool newContinuous)
	{
		continuous = newContinuous;
		enabled = continuous;
	}

    // Update is called once per frame
    void Update ()
	{
		YSort();
	}
	
	public void YSort()
	{
		if (spriteRenderer == null || sortingTransform == null) return;
	
		// Each world unit is 100 sorting steps: at y = 1.5 with offset 0 and original order 10,
		// the order is -150 + 10 = -140.
		spriteRenderer.sortingOrder = (int)((-sortingTransform.position.y + offset) * 100) + originalSortingOrder;
	}

    #endregion


} /* YSorting */
