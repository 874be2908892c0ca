using UnityEngine;



/// <summary>
///     Modified version of tk2dUIScrollableArea to make setting it up easier.
///     Instead of having to place the row contents manually, specify a generic object that contains
///     row data to be instantiated numerous time and placed in the scollable area.
/// </summary>
public class tk2dUIQuickScrollableArea : SolvaraMonoBehaviour
{
    // scrollable area component.
    public tk2dUIScrollableArea ScrollableArea;
    /// <summary>
    /// Receives the row index and the pooled item that now shows it; the handler fills in that
    /// row's data.
    /// </summary>
    public delegate void OnUpdateScrollItemHandler(int rowIdx, SolvaraMonoBehaviour scrollItemBase);
    public event OnUpdateScrollItemHandler OnUpdateScrollItem;
    // item template to reuse around
    public SolvaraMonoBehaviour ScrollItemTemplate;

    // spacing between the reused row items
    public float SpacingBetwElements;
    /// <summary>
    /// Size of the item pool; must be at least 1, since slot 0 is the template itself.
    /// </summary>
    public int ScrollListDisplayCount;

    private bool _isInitialised = false;
    private Transform _contentTransform;
    private SolvaraMonoBehaviour[] _scrollListItemInstances;
    private float _scrollItemInstanceOffset;

    // public members
    public SolvaraMonoBehaviour[] ScrollListItemInstances
    {
        get { return _scrollListItemInstances; }
    }

    public bool IsInitialised
    {
        get { return _isInitialised; }
    }

    /// <summary>
    /// Shifts which pooled item RefreshContent assigns to a row: row r uses slot (r +
    /// ScrollItemsOffset) mod ScrollListDisplayCount.
    /// </summary>
    public int ScrollItemsOffset { get; set; }

    // grabs the starting index of currently displayed elements
    public int CurDisplayedFirstElemIndex
    {
        get
        {
            if (ScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.XAxis)
            {
                // Content moves to negative x when scrolling along X and to positive y along Y,
                // hence the signs. Example: spacing 50, y 120 gives row 2; the cast truncates
                // toward zero.
                return (int)(-_contentTransform.localPosition.x / SpacingBetwElements);
            }
            else
            {
                return (int)(_contentTransform.localPosition.y / SpacingBetwElements);
            }
        }
    }

    /// <summary>
    /// Runs only once. It must run before anything that reads the content transform or the pool,
    /// and the template must already be a child of the content.
    /// </summary>
    public void Initialise()
    {
        if (_isInitialised)
        {
            return;
        }

        _isInitialised = true;

        //The parent of the template is the scroll content that holds all the scroll items
        _contentTransform = ScrollItemTemplate.transform.parent;

        //store the template's position original items, so offset calculation can be done in RefreshContent();
        if (ScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.YAxis)
        {
            // The template's local position is row 0's position; every other row is offset from
            // it.
            _scrollItemInstanceOffset = ScrollItemTemplate.transform.localPosition.y;
        }
        else
        {
            _scrollItemInstanceOffset = ScrollItemTemplate.transform.localPosition.x;
        }

        // instantiate required amoount of items.
        _scrollListItemInstances = new SolvaraMonoBehaviour[ScrollListDisplayCount];
        _scrollListItemInstances[0] = ScrollItemTemplate;


        for (int i = 1; i < ScrollListDisplayCount; ++i)
        {
            // each item is instantiated at its target world position, then parented to the content
            Vector3 instantiatePosition = ScrollItemTemplate.transform.position;
            if (ScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.XAxis)
            {
                instantiatePosition = ScrollItemTemplate.transform.position + new Vector3(SpacingBetwElements * i, 0, 0);
            }
            else
            {
                // Rows extend downward along Y and rightward along X.
                instantiatePosition = ScrollItemTemplate.transform.position + new Vector3(0, -SpacingBetwElements * i, 0);
            }

            _scrollListItemInstances[i] = (SolvaraMonoBehaviour)Instantiate(ScrollItemTemplate, instantiatePosition, Quaternion.identity);
            // Assigning parent keeps the world position, so each clone keeps its row spot inside
            // the content.
            _scrollListItemInstances[i].transform.parent = _contentTransform;
        }


        // subscribe to scroll event
        ScrollableArea.OnScroll += HandleScrolling;
    }

    public void SetContentLength(int numRows)
    {
        // Length in content units, e.g. 20 rows with spacing 50 gives 1000.
        ScrollableArea.ContentLength = numRows * SpacingBetwElements;
    }

    private void HandleScrolling(tk2dUIScrollableArea obj)
    {
        // Scroll events while inactive are dropped; items stay stale until the next refresh.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        RefreshContent(false);
    }

    public void RefreshContent(bool bruteforce = false)
    {
        // grab index required to be displayed at topmost.
        int firstRowIdx = 0;
        if (ScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.XAxis)
        {
            firstRowIdx = (int)(-_contentTransform.localPosition.x / SpacingBetwElements);
        }
        else
        {
            firstRowIdx = (int)(_contentTransform.localPosition.y / SpacingBetwElements);
        }

        // update all elements which position has changed.
        for (int i = 0; i < _scrollListItemInstances.Length; ++i)
        {
            int curRowIdx = firstRowIdx + i;
            // The modulo gives each row a fixed slot, so scrolling one row moves one item.
            // Example: 6 items, row 7 uses slot 1.
            int arrOffsetIdx = (curRowIdx + ScrollItemsOffset) % ScrollListDisplayCount;

            // Negative rows occur when the content is pulled before its start; those slots are
            // left in place.
            if (curRowIdx < 0)
            {
                continue;
            }

            float spacingValue = ScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.XAxis ? SpacingBetwElements : -SpacingBetwElements;
            float targetLocalPosition = curRowIdx * spacingValue + _scrollItemInstanceOffset;

            // Unless bruteforce is set, items already at their target are skipped, so only newly
            // exposed rows raise the update event.
            if (!bruteforce &&
                ScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.XAxis &&
                Mathf.Approximately(_scrollListItemInstances[arrOffsetIdx].transform.localPosition.x, targetLocalPosition))
            {
                continue;
            }
            else if (!bruteforce &&
                ScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.YAxis &&
                Mathf.Approximately(_scrollListItemInstances[arrOffsetIdx].transform.localPosition.y, targetLocalPosition))
            {
                continue;
            }

            // update positions if it changed.
            Vector3 newPosition = ScrollItemTemplate.transform.localPosition;
            if (ScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.XAxis)
            {
                newPosition.x = targetLocalPosition;
            }
            else
            {
                newPosition.y = targetLocalPosition;
            }

            _scrollListItemInstances[arrOffsetIdx].transform.localPosition = newPosition;

            // invoke content update event.
            if (OnUpdateScrollItem != null)
            {
                OnUpdateScrollItem(curRowIdx, _scrollListItemInstances[arrOffsetIdx]);
            }
        }
    }

    public void RefreshRows(int fromIdx, int toIdx)
    {
        // grab index required to be displayed at topmost.
        int firstRowIdx = 0;
        if (ScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.XAxis)
        {
            firstRowIdx = (int)(-_contentTransform.localPosition.x / SpacingBetwElements);
        }
        else
        {
            firstRowIdx = (int)(_contentTransform.localPosition.y / SpacingBetwElements);
        }

        // update all displayed elements within the requested range.
        for (int i = 0; i < _scrollListItemInstances.Length; ++i)
        {
            int curRowIdx = firstRowIdx + i;
            int arrOffsetIdx = (curRowIdx + ScrollItemsOffset) % ScrollListDisplayCount;

            if (curRowIdx < 0)
            {
                continue;
            }

            float spacingValue = ScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.XAxis ? SpacingBetwElements : -SpacingBetwElements;
            float targetLocalPosition = curRowIdx * spacingValue + _scrollItemInstanceOffset;

            // Only rows in fromIdx..toIdx, inclusive, are repositioned and re-raised.
            if (curRowIdx >= fromIdx && curRowIdx <= toIdx)
            {
                Vector3 newPosition = ScrollItemTemplate.transform.localPosition;
                if (ScrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.XAxis)
                {
                    newPosition.x = targetLocalPosition;
                }
                else
                {
                    newPosition.y = targetLocalPosition;
                }

                _scrollListItemInstances[arrOffsetIdx].transform.localPosition = newPosition;

                // invoke content update event.
                if (OnUpdateScrollItem != null)
                {
                    OnUpdateScrollItem(curRowIdx, _scrollListItemInstances[arrOffsetIdx]);
                }
            }
        }
    }
}
