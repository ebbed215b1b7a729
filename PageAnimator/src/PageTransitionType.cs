/*
 * Lists the slide animations a page transition can use when switching pages.
 */
namespace PageAnimator
{
    public enum PageTransitionType
    {
        SlideBothHorizontallyLR,
        SlideBothHorizontallyRL,
        /// <summary>
        /// Push sets this before queuing its slide-in.
        /// </summary>
        SlideInFromBottom,
        SlideInFromTop,
        SlideDown,
        SlideUp
    }
}
