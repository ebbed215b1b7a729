using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.Threading.Tasks;
using VIAPluginBridge;

namespace PageAnimator
{
    /// <summary>
    /// Interaction logic for PageTransitor.xaml
    /// </summary>
    public partial class PageTransitor : UserControl
    {
        #region DependencyProperties

        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(object), typeof(PageTransitor),
            new UIPropertyMetadata(new PropertyChangedCallback(OnCurrentPageChanged)));

        public static readonly DependencyProperty TransitionTypeProperty =
            DependencyProperty.Register("TransitionType", typeof(PageTransitionType), typeof(PageTransitor),
            new UIPropertyMetadata());

        public object CurrentPage
        {
            get { return GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        public PageTransitionType TransitionType
        {
            get { return (PageTransitionType)GetValue(TransitionTypeProperty); }
            set { SetValue(TransitionTypeProperty, value); }
        }

        public static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                
            }
            catch (Exception)
            {
            }
        }
        #endregion
        private ContentControl currentPresenter;
        private ContentControl newPresenter;
        private Stack<object> pageStack;

        private Storyboard slideDown;
        private Storyboard slideInFromBottom;
        private Storyboard slideHorizontallyRL;
        private Storyboard slideHorizontallyLR;
        bool _bIsAnimating = false;
        AutoResetEvent autoEvent;
        // Each transition is queued behind the one called before it, so they wait for the event
        // and run in the order they were called.
        Task _queuedTransitions = Task.CompletedTask;
        IViaPlugin _viaPlugin;


        public PageTransitor()
        {
            InitializeComponent();
            // Starts signalled so the first queued transition runs at once; each Completed handler
            // sets it again, so at most one animation runs at a time.
            autoEvent = new AutoResetEvent(true);
            pageStack = new Stack<object>();
            slideDown = this.Resources["SlideDown"] as Storyboard;
            slideInFromBottom = this.Resources["SlideInFromBottom"] as Storyboard;
            slideHorizontallyRL = this.Resources["SlideBothHorizontallyRL"] as Storyboard;
            slideHorizontallyLR = this.Resources["SlideBothHorizontallyLR"] as Storyboard;
            _viaPlugin = PluginFactory.GetViaPlugInterface();
            // Presenter2 is declared after Presenter1 in the Grid, so it draws on top and starts
            // as the visible presenter; Presenter1 starts hidden.
            currentPresenter = Presenter2;
                  
        }


        //Based on the type, TransitPage will call respective transition animations
        private void TransitPage(object newPage, object oldPage)
        {
            switch (TransitionType)
            {
                case PageTransitionType.SlideBothHorizontallyRL:
                    SlideBothHorizontallyRL(newPage);
                    break;

                case PageTransitionType.SlideInFromBottom:
                    SlideInFromBottom(newPage);
                    break;

                case PageTransitionType.SlideDown:
                    SlideDown(oldPage);
                    break;

                default:
                    break;
            }
        }

        //Slide down animation where the new content slides down to show
        private void SlideDown(object oldPage)
       {
            _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor",
                "SlideDown", 0, String.Format("PageTransition: Step 4 - {0} Popped from stack and Sliding Down Begins", oldPage));
            if (currentPresenter == Presenter1)
            {
                newPresenter = Presenter2;
            }
            else
            {
                newPresenter = Presenter1;
            }
            newPresenter.Visibility = Visibility.Visible;
            newPresenter.Content = oldPage;
            // Only the front presenter moves; the popped page is already placed under it, so
            // sliding it down by 600 uncovers the old page.
            Storyboard.SetTarget(slideDown.Children[0], currentPresenter);
            slideDown.Begin();
       }       
        
        //Slide Left animation where the currently shown page will slide to left and new page enters from right
        private void SlideBothHorizontallyRL(object newPage)
        {
            _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor",
                                    "SlideBothHorizontallyRL", 0, "PageTransition: Step 4 - Sliding Left begins");
            if (currentPresenter == Presenter1)
            {
                newPresenter = Presenter2;
            }
            else
            {
               newPresenter = Presenter1;
            }
            // Children[0] moves the outgoing page from 0 to -800 and Children[1] brings the new
            // page from 800 to 0, both over 0.5 s.
            Storyboard.SetTarget(slideHorizontallyRL.Children[0], currentPresenter);
            Storyboard.SetTarget(slideHorizontallyRL.Children[1], newPresenter);
            newPresenter.Visibility = Visibility.Visible;
            newPresenter.Content = newPage;
            slideHorizontallyRL.Begin();
        }              
        
        //Slide right animation where the currently shown page will slide to right and new page enters from left
        private void SlideBothHorizontallyLR(object newPage)
        {
            _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "", "", 0, "Animator: Sliding Right");
            if (currentPresenter == Presenter1)
            {
                newPresenter = Presenter2;
            }
            else
            {
                newPresenter = Presenter1;
            }
            // In the LR storyboard the order is the other way round: Children[0] brings the new
            // page in from -800, and Children[1] moves the current page out to 800.
            Storyboard.SetTarget(slideHorizontallyLR.Children[0], newPresenter);
            Storyboard.SetTarget(slideHorizontallyLR.Children[1], currentPresenter);
            newPresenter.Visibility = Visibility.Visible;
            newPresenter.Content = newPage;
            slideHorizontallyLR.Begin();
        }
        
        //Slide to Top animation where the new page slides from bottom to show on top of the current page.
        private void SlideInFromBottom(object newPage)
        {
            // The z-index is set so the incoming presenter draws above the current one while it
            // rises from Y=600 to 0.
            if (currentPresenter == Presenter1)
            {
                System.Windows.Controls.Panel.SetZIndex(Presenter1, 0);
                newPresenter = Presenter2;
            }
            else
            {
                // With Presenter1 at 1 it draws above Presenter2 (default 0, later in the Grid).
                System.Windows.Controls.Panel.SetZIndex(Presenter1, 1);
                newPresenter = Presenter1;
            }
            Storyboard.SetTarget(slideInFromBottom.Children[0], newPresenter);
            newPresenter.Visibility = Visibility.Visible;
            newPresenter.Content = newPage;
            slideInFromBottom.Begin();
        }

        //end of slide to top animation, reset the old presenter
        private void SlideInFromBottom_Completed(object sender, EventArgs e)
        {
            (newPresenter.RenderTransform as TranslateTransform).Y = 0;
            // Hidden, not Collapsed, so the layout stays the same for the next slide.
            currentPresenter.Visibility = Visibility.Hidden;
            currentPresenter = newPresenter;
            _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor",
                        "SlideIn_Completed", 0, "PageTransition: Step 5 - Sliding in completed, setting the event");
            // The event is set before OnPageVisible, so a transition queued by that callback can
            // begin.
            autoEvent.Set();
            // Only the slide-in path tells the page it is fully visible; the other Completed
            // handlers do not.
            ITransitionPage visiblePage = currentPresenter.Content as ITransitionPage;
            if (null != visiblePage)
            {
                visiblePage.OnPageVisible();
            }
        }

        //end of slide down animation, reset the old presenter
        void SlideDown_Completed(object sender, EventArgs e)
        {
            // The z-index order is rebuilt so the presenter that becomes current sits on top for a
            // later slide in.
            if (currentPresenter == Presenter1)
            {
                System.Windows.Controls.Panel.SetZIndex(Presenter1, 0);
            }
            else
            {
                System.Windows.Controls.Panel.SetZIndex(Presenter1, 1);
            }
            currentPresenter.Visibility = Visibility.Hidden;
            currentPresenter = newPresenter;
            _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor",
                       "SlideDown_Completed", 0, "PageTransition: Step 5 Sliding down completed, setting the event");
            autoEvent.Set();
        }

        //end of slide to Left animation, reset the old presenter
        void SlideBothHorizontallyRL_Completed(object sender, EventArgs e)
        {
            // The presenter that leaves (to X=-800) is pushed behind the new one, which ends at
            // X=0.
            if (currentPresenter == Presenter2)
            {
                System.Windows.Controls.Panel.SetZIndex(Presenter1, 1);
            }
            else
            {
                System.Windows.Controls.Panel.SetZIndex(Presenter1, 0);
            }
            (newPresenter.RenderTransform as TranslateTransform).X = 0;
            (currentPresenter.RenderTransform as TranslateTransform).X = 0;

            currentPresenter.Visibility = Visibility.Hidden;
            currentPresenter = newPresenter;
            _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor",
                    "SlideRL_Completed", 0, "PageTransition: Step 5 - Sliding Left completed, setting the event");
            autoEvent.Set();
        }

        //end of slide to right animation, reset the old presenter
        void SlideBothHorizontallyLR_Completed(object sender, EventArgs e)
        {
            if (currentPresenter == Presenter2)
            {
                System.Windows.Controls.Panel.SetZIndex(Presenter1, 1);
            }
            else
            {
                System.Windows.Controls.Panel.SetZIndex(Presenter1, 0);
            }
            (newPresenter.RenderTransform as TranslateTransform).X = 0;
            (currentPresenter.RenderTransform as TranslateTransform).X = 0;

            currentPresenter.Visibility = Visibility.Hidden;
            currentPresenter = newPresenter;
            _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "", "", 0, "Animator: Sliding Right completed, setting the event");
            autoEvent.Set();
        }

        #region Public functions
        
        //This call will show the new page with Slide To top animation where the new page slides from bottom to show on top of the current page.
        public void Push(object newPage)
        {
            // Only Push and Pop set TransitionType; Show and ShowReverse call their animations
            // directly and leave it unchanged.
            this.TransitionType = PageTransitionType.SlideInFromBottom;
            // On first use there is nothing to animate from, so the page is shown directly and the
            // event is never waited on.
            if (currentPresenter.Content == null)
            {
                _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor", "Push",
                    0, String.Format("PageTransition: Step Final - New page ({0}) will be shown",newPage));
                currentPresenter.Content = newPage;
                return;
            }
            _queuedTransitions = _queuedTransitions.ContinueWith(o =>
            {
                _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor", "Push",
                   0, "PageTransition: Step 3 - Waiting for Sliding in");
                // Blocks this pool thread, not the UI thread, until the running animation's
                // Completed handler sets the event; the queue keeps the calls in order.
                autoEvent.WaitOne();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The stack is touched only on the dispatcher thread, after the wait, so it
                    // records whatever page was showing when this push actually starts.
                    pageStack.Push(currentPresenter.Content);
                    _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor", "Push",
                    0, String.Format("PageTransition: Step 4 {0} is pushed on to stack and Slide In begins", currentPresenter.Content));
                    SlideInFromBottom(newPage);
                }));
            });
        }

        //Clears the current page and show the old page with Slide down animation
        public void Pop()
        {
            // Checked before queuing so the caller gets the exception on its own thread; while
            // transitions are still queued a push may yet fill the stack, hence the second check.
            if (pageStack.Count() == 0 && _queuedTransitions.IsCompleted)
            {
                throw new Exception("Pages are not available to pop-out");
            }
            this.TransitionType = PageTransitionType.SlideDown;
            _queuedTransitions = _queuedTransitions.ContinueWith(o =>
            {
                _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor", "Pop",
                      0, "PageTransition: Step 3 - Waiting for Sliding down");
                autoEvent.WaitOne();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Checked again because an earlier queued Pop may have emptied the stack while
                    // this one waited; no animation runs, so the event is set again here.
                    if (pageStack.Count == 0)
                    {
                        _viaPlugin.DebugPrint((uint)TraceLevel.ERROR, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor", "Pop",
                       0, "PageTransition: Step 3 - Stack is empty");
                        autoEvent.Set();
                        return;
                    }
                    // The event is already taken here; only SlideDown_Completed sets it again.
                    SlideDown(pageStack.Pop());
                }));
            }); 
        }

        //Shows the new page with Left to Right animation, like a screen change
        public void Show(object newPage)
        {
          if (currentPresenter.Content == null)
            {
                _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor", "Show",
                                0, String.Format("PageTransition: Step Final - New page ({0}) will be shown", newPage));
                currentPresenter.Content = newPage;
                return;
            }

            _queuedTransitions = _queuedTransitions.ContinueWith(o =>
            {
                _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "PageTransitor",
                        "Show", 0, "PageTransition: Step 3 - Waiting for Sliding Left");
                autoEvent.WaitOne();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SlideBothHorizontallyRL(newPage);
                }));
            });
        }

           //Show page in reverse
        public void ShowReverse(object newPage)
        {
            
            //not null check
            if (currentPresenter.Content == null)
            {
            currentPresenter.Content = newPage;
            return;
            }

            _queuedTransitions = _queuedTransitions.ContinueWith(o =>
            {
                _viaPlugin.DebugPrint((uint)TraceLevel.TRACE1, (uint)ETraceCategory.VIA_TRACE_CAT_SYSTEM_BIT_MASK, "", "", 0, "Animator: Waiting for Sliding Left");
                autoEvent.WaitOne();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SlideBothHorizontallyLR(newPage);
                }));
            });
        }

        //Returns the page that is at the top of the navigation
        public object GetTopOfStackPage()
        {
            // Throws InvalidOperationException when the stack is empty.
            return pageStack.Peek();
        }

        //Returns the currently visibile page
        public object GetVisiblePage()
        {
            return currentPresenter.Content;
        }

        //Clear the page stack
        public void ClearPageStack(Action<object> execute)
        {
            if (execute != null)
            {
                // Items are handed over from the top of the stack to the bottom before all are
                // removed.
                foreach (var item in pageStack)
                {
                    execute(item);
                }
            }
            pageStack.Clear();


        }
        #endregion
    }
}
