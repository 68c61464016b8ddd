/*
 * Shows a long list in an NGUI panel from a fixed pool of three pages of cloned items, recycling
 * whole pages as the user scrolls instead of making one object per entry. Awake builds the scroll
 * view, grid and pool, and Init asks the populateItems callback to fill each page. Update tracks
 * which page is under the panel centre and, while momentum carries past it, refills the page on
 * the far side and moves it to the near side. Items are then renamed so the grid sorts them by
 * index, and the scroll position shifts by one page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class InfiniteScroll : MonoBehaviour
{
    const int numberOfPages = 3;


    [SerializeField] GameObject itemTemplate;

    [SerializeField] UIGrid.Arrangement arrangement = UIGrid.Arrangement.Vertical;

    [SerializeField] Vector2 cellSize;

    [SerializeField] UIProgressBar scrollBar;

    public int firstIndex { get; private set; }
    public int lastIndex { get; private set; }

    UIGrid grid;
    UIScrollView scrollView;
    UIPanel panel;
    List<List<GameObject>> pages = new List<List<GameObject>>();
    int currentPage = 1;
    int itemsPerPage;

    /// <summary>
    /// Called as (start index, count, page list); it fills up to count items of the list and
    /// returns how many it filled. Forward recycling accepts 1 to count, but backward recycling
    /// requires exactly count.
    /// </summary>
    public Func<int, int, List<GameObject>, int> populateItems;

    [HideInInspector]
    public int totalNumberOfItems; 

    /// Disable the template object
    void Start()
    {
        itemTemplate.SetActive(false);
    }

    void Awake()
    {
        for (int i = 0; i < numberOfPages; i++)
        {
            pages.Add(new List<GameObject>());
        }

        panel = GetComponent<UIPanel>();
        scrollView = gameObject.AddComponent<UIScrollView>();
        grid = NGUITools.AddChild<UIGrid>(gameObject);

        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.cellWidth = cellSize.x;
        grid.cellHeight = cellSize.y;
        grid.arrangement = arrangement;
        if (arrangement == UIGrid.Arrangement.Vertical)
        {
            scrollView.movement = UIScrollView.Movement.Vertical;
            // One page holds as many cells as cover the panel, rounded up: a 500-pixel panel with
            // 120-pixel cells gives ceil(4.17) = 5, so the pool holds 15 items.
            itemsPerPage = Mathf.CeilToInt(panel.height / (cellSize.y));
        }
        else
        {
            scrollView.movement = UIScrollView.Movement.Horizontal;
            itemsPerPage = Mathf.CeilToInt(panel.width / (cellSize.x));
        }

        for (int j = 0; j < numberOfPages; j++)
        {
            for (int i = 0; i < itemsPerPage; i++)
            {
                GameObject child = CreateItem();
                pages[j].Add(child);
            }
        }
    }

    public void Init()
    {
        firstIndex = 0;
        lastIndex = firstIndex + itemsPerPage * numberOfPages;
        currentPage = 1;
        for (int i = 0; i < numberOfPages && populateItems != null; i++)
        {
            populateItems(itemsPerPage * i, itemsPerPage, pages[i]);
        }

        SortItems();
        if (scrollBar != null)
        {
            scrollBar.alpha = 0.0f;
        }
    }

    public void Clear()
    {
        // Returns early if Awake has not yet built the pages; firstIndex and lastIndex keep their
        // values.
        if (pages.Count == 0)
        {
            return;
        }
        for(int i = 0; i < numberOfPages; ++i)
        {
            for (int j = 0; j < itemsPerPage; j++)
            {
                GameObject child = pages[i][j];
                child.SetActive(false);
            }
        }
        SortItems();
        JumpToTop();
    }

    void JumpToTop()
    {
        float adjustment = 0.0f;
        // Using the current offset as the adjustment makes AdjustScrollPosition bring the clip
        // offset back to zero along the scroll axis.
        if (arrangement == UIGrid.Arrangement.Vertical)
        {
            adjustment = panel.clipOffset.y;
        }
        else
        {
            adjustment = -panel.clipOffset.x;
        }

        AdjustScrollPosition(adjustment);
    }
    
    void AdjustScrollPosition(float adjustment)
    {
        // The clip offset and the panel's local position move by equal and opposite amounts, so
        // the clipped window stays put on screen while the content beneath it moves.
        Vector2 clipOffset = panel.clipOffset;
        Vector3 localPosition = panel.transform.localPosition;
        if (arrangement == UIGrid.Arrangement.Vertical)
        {
            clipOffset.y -= adjustment;
            localPosition.y += adjustment;
        }
        else
        {
            clipOffset.x += adjustment;
            localPosition.x -= adjustment;
        }
        panel.clipOffset = clipOffset;
        panel.transform.localPosition = localPosition;
    }

    /// Assign all items their names accordingly to their order
    void SortItems()
    {
        int i = firstIndex;
        foreach(List<GameObject> page in pages)
        {
            foreach (GameObject go in page)
            {
                // Six-digit zero padding makes the grid's alphabetic sort match index order, so
                // Item000010 follows Item000009.
                go.name = string.Format("Item{0:000000}", i);
                i++;
            }
        }
        grid.Reposition();
    }

    /// on scrolling up, shift the first page off the top and use it as last 
    void Update()
    {   
        if(populateItems == null)
            return;

        // Momentum is a vertical movement after we've dragged the menu up and released it
        float momentum = arrangement == UIGrid.Arrangement.Vertical ? scrollView.currentMomentum.y : scrollView.currentMomentum.x;
        float cellDimension; // size of one page of cells
        int currentIndex;
        int firstPageIndex = firstIndex / itemsPerPage;
        if (arrangement == UIGrid.Arrangement.Vertical)
        {
            cellDimension = cellSize.y * itemsPerPage;
            // Finds the page under the panel centre: with a 600-pixel page, a 500-pixel panel and
            // clipOffset.y of -400, floor((250 + 400) / 600) = 1 page past the first loaded page.
            currentIndex = firstPageIndex + Mathf.FloorToInt((panel.height / 2.0f - panel.clipOffset.y) / cellDimension);
        }
        else
        {
            cellDimension = cellSize.x * itemsPerPage;
            currentIndex = firstPageIndex + Mathf.FloorToInt((panel.width / 2.0f - panel.clipOffset.x) / cellDimension);
        }
        // With 23 items and 5 per page this is (23 - 1) / 5 = 4.
        int lastPageIndex = totalNumberOfItems > 0 ? (totalNumberOfItems - 1) / itemsPerPage : 0;
        bool isEmpty = (totalNumberOfItems == 0);

        if (currentIndex != currentPage && currentIndex > 0 && (currentIndex < lastPageIndex || isEmpty))
        {
            // Scrolling forward reuses the first page for the items starting at lastIndex, at most
            // 50 times per frame. A bad return count is logged and that pass moves nothing; a
            // short final page hides its unused slots.
            for (int i = 0; lastIndex < totalNumberOfItems && currentIndex > currentPage && momentum > 0 && i < 50; i++)
            {
                List<GameObject> firstPage = pages.First();

                int numReturned = populateItems(lastIndex, itemsPerPage, firstPage);
                if (numReturned <= 0 || numReturned > itemsPerPage)
                {
                    Debug.LogError("populateItems callback behaves incorrectly! returned: " + numReturned);
                    continue;
                }

                for (int k = 0; k < firstPage.Count; k++)
                {
                    bool activeChild = k < numReturned;
                    firstPage[k].gameObject.SetActive(activeChild);
                }

                pages.Add(firstPage);
                pages.RemoveAt(0);

                firstIndex += itemsPerPage;
                lastIndex += itemsPerPage;

                SortItems();

                // Moves the view back by one page length to offset the page that was taken from
                // above it.
                AdjustScrollPosition(-cellDimension);
                currentPage++;
            }
            // Scrolling backward mirrors the forward case, reusing the last page for the
            // itemsPerPage items just before firstIndex.
            for (int i = 0; firstIndex >= itemsPerPage && currentIndex < currentPage && momentum < 0 && i < 50; i++)
            {
                List<GameObject> lastPage = pages.Last();

                int numReturned = populateItems(firstIndex - itemsPerPage, itemsPerPage, lastPage);
                if (numReturned != itemsPerPage)
                {
                    Debug.LogError("populateItems callback behaves incorrectly! returned: " + numReturned + " expected: " + itemsPerPage);
                    continue;
                }

                for (int k = 0; k < lastPage.Count; k++)
                {
                    lastPage[k].gameObject.SetActive(true);
                }

                pages.Insert(0, lastPage);
                // After the insert the list holds four entries and index 3 is the old reference to
                // the moved page, so removing it restores three pages.
                pages.RemoveAt(numberOfPages);

                firstIndex -= itemsPerPage;
                lastIndex -= itemsPerPage;

                SortItems();

                AdjustScrollPosition(cellDimension);
                currentPage--;
            }
            
        }

        if (scrollBar != null)
        {
            float maxSizeInPx = totalNumberOfItems * cellSize.y - panel.height;
            // Both values use cellSize.y and panel height: with 23 items, 120-pixel cells and a
            // 500-pixel panel, the maximum is 2260; at firstIndex 5 and clipOffset.y of -100 the
            // position is 700, giving 0.31.
            float currPosInPx = firstIndex * cellSize.y - panel.clipOffset.y;

            scrollBar.alpha = 1.0f;
            scrollBar.value = maxSizeInPx > 0 ? (currPosInPx/maxSizeInPx) : 0f;
        }

    }
    
    GameObject CreateItem()
    {
        var child = Instantiate(itemTemplate) as GameObject;
        // Each clone gets a UIDragScrollView bound to this scroll view, so dragging an item
        // scrolls the list, and it starts inactive.
        GameObjectTools.AddChild(grid.transform, child.transform);

        UIDragScrollView dragScrollView = child.GetComponent<UIDragScrollView>() ?? child.AddComponent<UIDragScrollView>();
        dragScrollView.scrollView = scrollView;

        child.SetActive(false);
        return child;
    }

}
