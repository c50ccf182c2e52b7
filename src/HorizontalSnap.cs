using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Handles horizontal snapping and animated swipe UI customization (for owned equipment)
/// </summary>
public class HorizontalSnap : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

 //what is visible to the UI
    public RectTransform Container; // container of the items
    public int ItemsPerPage; // how many items should be visible at the same time?
    public float ScrollSpeed = 1.0f; // speed of the animation
    public float ItemScale = 1.0f; // scale of individual items
    public Button ButtonNext; // button to go forward
    public Button ButtonBack; // button to go back
    public GameObject SwipeText; // the text that says the user can swipe. Disable on certain conditions
    public bool ForceLeft; // force align left?
    public GameObject FakeHolderPrefab; // the holder a child is put in when AddChild is asked for one

    private int index;
    private float childSize;
    private GridLayoutGroup grid;
    private bool moveNext;
    private bool moveBack;
    private float extraGap;

    private Vector3 tempMousePos;
    private Vector3 tempContainerPos;
    private bool isScrolling;

    private float scrollSpeed;
    private int scrollDir = 1;
    private List<GameObject> children = new List<GameObject>();

    public void Start()
    {
        grid = Container.GetComponent<GridLayoutGroup>();
        // The grid's horizontal spacing is added to the cell width, so one scroll step equals one
        // cell plus its gap.
        extraGap = grid.spacing.x;

        if (ButtonNext != null)
        {
            ButtonNext.onClick.AddListener(this.Next);
        }

        if (ButtonBack != null)
        {
            ButtonBack.onClick.AddListener(this.Back);
        }

        UpdateInfo();
    }

    public void ScrollToBeginning(bool instant = false)
    {
        index = 0;

        if (instant)
        {
            var p = Container.localPosition;
            p.x = 0;
            Container.localPosition = p;
        }
        else
        {
            StopAllCoroutines();
            StartCoroutine(AnimateList());
        }
    }

    public void RemoveAll()
    {
        index = 0;
        ScrollToBeginning(true);

        // Destroy is deferred to the end of the frame, so Container.childCount still counts these
        // children until then.
        children.ForEach((c) => { GameObject.Destroy(c.gameObject); });
        children.Clear();
    }

    /// <summary>
    /// Add a new game object to the container
    /// </summary>
    /// <param name="child">Child.</param>
    public void AddChild(Transform child, bool goNext = false, bool needsFakeHolder = false)
    {
        if (needsFakeHolder)
        {
            GameObject fakeHolder = GameObject.Instantiate(FakeHolderPrefab, Container);
            // With a fake holder the list tracks the holder, not the child; RemoveChild relies on
            // this to destroy the holder.
            child.SetParent(fakeHolder.transform, false);
            children.Add(fakeHolder);
        }
        else
        {
            child.SetParent(Container, false);
            children.Add(child.gameObject);
        }

        UpdateInfo();

        if (goNext)
        {
            Next();
        }
    }

    /// <summary>
    /// Removes an child from the container
    /// </summary>
    /// <param name="child">Child.</param>
    public void RemoveChild(Transform child)
    {
        // A child that sits in a fake holder is removed by destroying the holder, which takes the
        // child with it.
        if (child.parent != null && children.Contains(child.parent.gameObject))
        {
            Destroy(child.parent.gameObject);
        }
        else
        {
            Destroy(child.gameObject);
        }

        // remove null children from list
        children.RemoveAll((c) => c == null || c.gameObject == null);
        UpdateInfo();
    }

    /// <summary>
    /// Updates internal calculations. 
    /// </summary>
    public void UpdateInfo()
    {
        // childSize is the step width, for example cell 200 plus spacing 20 gives 220; item n is
        // at x = -220 * n.
        childSize = Container.GetComponent<GridLayoutGroup>().cellSize.x + extraGap;
        UpdateButtons();
    }

    /// <summary>
    /// Update UI buttons based on number of children
    /// </summary>
    private void UpdateButtons()
    {
        if (grid != null)
        {
            // Fewer items than a page are centred unless ForceLeft is set; otherwise they align
            // left so index 0 sits at x = 0.
            if (!ForceLeft && Container.childCount < ItemsPerPage)
            {
                grid.childAlignment = TextAnchor.MiddleCenter;
            }
            else
            {
                grid.childAlignment = TextAnchor.MiddleLeft;
            }
        }

        // Next is shown only while more than a page is still ahead; for example 5 items and 3 per
        // page allows index 0 to 1.
        if (ButtonNext != null)
            ButtonNext.gameObject.SetActive(index < Container.childCount - ItemsPerPage);
        if (ButtonBack != null)
            ButtonBack.gameObject.SetActive(index > 0);
        SwipeText.SetActive(Container.childCount >= ItemsPerPage);
    }

    /// <summary>
    /// Scroll to the next item
    /// </summary>
    public void Next()
    {
        moveNext = true;
        moveBack = false;

        index++;

        if (index > Container.childCount - ItemsPerPage)
        {
            // Clamps to the last full page; with fewer items than ItemsPerPage this would be
            // negative, so it is raised to 0.
            index = Container.childCount - ItemsPerPage;

            if (index < 0)
                index = 0;
        }

        StopAllCoroutines();
        StartCoroutine(AnimateList());
    }

    /// <summary>
    /// Scroll to the previous item
    /// </summary>
    public void Back()
    {
        moveBack = true;
        moveNext = false;
        index--;

        if (index < 0)
        {
            index = 0;
        }

        StopAllCoroutines();
        StartCoroutine(AnimateList());
    }

    /// <summary>
    /// Stop moving the list
    /// </summary>
    public void ExitButton()
    {
        moveNext = false;
        moveBack = false;
    }

    /// <summary>
    /// Goes to a specific index
    /// </summary>
    /// <param name="index">Index.</param>
    public void GoToIndex(int index)
    {
        // clamp the index to the last full page
        this.index = Mathf.Clamp(index, 0, Mathf.Max(0, Container.childCount - ItemsPerPage));
        StopAllCoroutines();

        // StartCoroutine fails on an inactive object, so the index is stored and no animation
        // runs.
        if (isActiveAndEnabled)
        {
            StartCoroutine(AnimateList());
        }
    }

    /// <summary>
    /// Animate the container to the target position and updates buttons accordingly
    /// </summary>
    private IEnumerator AnimateList()
    {
        float timer = 0;
        Vector3 startPos = Container.localPosition;
        Vector3 endPos = startPos;
        // Keeps the current y and z; only x moves, to -childSize * index.
        endPos.x = -childSize * index;

        // We update buttons even before the animation ends to allow for fast-scrolling.
        UpdateButtons();

        moveNext = false;
        moveBack = false;

        while (timer < 1.0f)
        {
            // ScrollSpeed 1 takes one second; 2 takes half a second.
            timer += Time.deltaTime * ScrollSpeed;

            Container.localPosition = Vector3.Lerp(startPos, endPos, Mathf.SmoothStep(0f, 1f, timer));
            yield return null;
        }

        timer = 0;
        // Snaps to the exact end, since the last step can overshoot timer 1.
        Container.localPosition = endPos;

        // moveNext and moveBack are cleared at the start of the coroutine, so they are set again
        // only if Next or Back runs during the animation, which restarts the coroutine anyway.
        if (moveNext)
        {
            index++;

            if (index > Container.childCount - ItemsPerPage)
            {
                index = Container.childCount - ItemsPerPage;

                if (index < 0)
                    index = 0;
            }

            StartCoroutine(AnimateList());
        }
        else if (moveBack)
        {
            index--;

            if (index < 0)
            {
                index = 0;
            }

            StartCoroutine(AnimateList());
        }
    }

    /// <summary>
    /// Occurs when i begin drag.
    /// </summary>
    /// <param name="data">Data.</param>
    public void OnBeginDrag(PointerEventData data)
    {
        // With fewer items than a page, dragging is ignored so the list stays put.
        if (Container.childCount - ItemsPerPage < 0) return;

        StopAllCoroutines();

        isScrolling = false;
        scrollSpeed = 0;

        tempMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        tempContainerPos = Container.localPosition;
    }

    /// <summary>
    /// Occurs when i drag.
    /// </summary>
    /// <param name="data">Data.</param>
    public void OnDrag(PointerEventData data)
    {
        if (Container.childCount - ItemsPerPage < 0) return;

        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        float diff = mousePos.x - tempMousePos.x;

        // calculate the offset to apply to the container
        Container.Translate(new Vector3(diff, 0f, 0f));
        // Reset every frame so diff is the movement since the last drag event, not since the drag
        // began.
        tempMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }

    /// <summary>
    /// Occurs when i end drag.
    /// </summary>
    /// <param name="data">Data.</param>
    public void OnEndDrag(PointerEventData data)
    {
        if (Container.childCount - ItemsPerPage < 0) return;

        // calculate scroll speed according to the mouse/finger position
        scrollSpeed = (Input.mousePosition.x - tempMousePos.x);

        // only scroll when we don't continue to scroll (inertia)
        if (!isScrolling)
        {
            // index = the closest card 
            int ind = Mathf.FloorToInt((-Container.localPosition.x + (childSize / 2.0f)) / childSize);

            // clamp the index to the amount of cards
            index = Mathf.Clamp(ind, 0, Container.childCount - ItemsPerPage);

            StopAllCoroutines();
            StartCoroutine(AnimateList());
        }
    }


    // inertia!
    private void Update()
    {
        // we need to move the container (for fast scrolling)
        if (isScrolling)
        {
            Container.localPosition += new Vector3(scrollSpeed * scrollDir, 0f, 0f);
            // Speed drops by 90 units per second of frame time until it reaches 0.
            scrollSpeed -= Time.deltaTime * 90f;

            // container has stopped (either by reaching the beginning or end of the Container, or by running out of juice)
            if (scrollSpeed <= 0f || Container.localPosition.x >= 0 || Container.localPosition.x <= -childSize * (Container.childCount - ItemsPerPage))
            {
                isScrolling = false;

                // find the closest element and animate
                int ind = Mathf.FloorToInt((-Container.localPosition.x + (childSize / 2.0f)) / childSize);

                index = Mathf.Clamp(ind, 0, Container.childCount - ItemsPerPage);

                StopAllCoroutines();
                StartCoroutine(AnimateList());
            }
        }
    }
}
