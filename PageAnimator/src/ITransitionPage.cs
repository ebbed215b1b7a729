namespace PageAnimator
{ 
    /// <summary>
    /// Interface for handling events on transition Pages. Gets called when the Page is fully visibe.
    /// </summary>
    public interface ITransitionPage
    {
        /// <summary>
        /// Called When the page is fully Visible.
        /// </summary>
        void OnPageVisible();
    }
}
