namespace shared_base
{

    using System;

    /// <summary>
    /// Dradavex app should implement this to show a model on the right tab,
   /// and for the methods showModel which do not pass in a tab number, it should
   /// use the current tab.
    /// 
    /// </summary>
    public interface GuiBase
    {

        /// <summary>
        /// Show a page using the current screen.
        /// </summary>
        /// <param name="model">The model to show.</param>
        void showModel(PageModel model);

        /// <summary>
        /// If the tab paramater is -1, then it's the same as
        /// showModel(PageModel model). Otherwise this method selects the correct tab before
        /// showing the page.
        /// </summary>
        /// <param name="model">The model to show.</param>
        /// <param name="tab">The tab on which to show it.</param>
        void showModel(PageModel model, int tab);

        /// <summary>
        /// If the tab paramater is -1, then it's the same as
        /// showModel(PageModel model). Otherwise this method selects the correct tab before
        /// replacing the page.
        /// </summary>
        /// <param name="model">The model to show.</param>
        /// <param name="tab">The tab on which to show it.</param>
        void replaceModel(PageModel model, int tab, bool forwardAnimation);

        /// <summary>
        /// Gives the top model in the stack.
        /// </summary>
        /// <param name="tab">The tab to peek at.</param>
        /// <returns>The page model at the top of the tab's stack.</returns>
        PageModel peekModel(int tab);

        /// <summary>
        /// Pops a model off the stack, showing the one below it.
        /// </summary>
        /// <returns>The new height of the tab's model stack.</returns>
        /// <param name="tab">The tab on which to pop a model.</param>
        int popModel(int tab);

        /// <summary>
        /// Gets the size of the model stack for the given tab.
        /// </summary>
        /// <returns>The tab's model stack size.</returns>
        /// <param name="tab">The tab to query.</param>
        int modelCount(int tab);

        /// <summary>
        /// Runs the given code on the GUI Thread (either normal thread running GUI or the
        /// separate thread that handles the GUI).
        /// </summary>
        /// <param name="code">The code to run.</param>
        void runOnUiThread(Action code);

        /// <summary>
        /// The Subapp means a blocking modal dialog with a new navigation stack in it that
        /// is within the main navigation stack on the appropriate tab for whatever model is
        /// there. This made sense for running the Survey, but other cool things could be
        /// done with it.
        /// Pushes a subapp onto the subapp stack.
        /// </summary>
        /// <param name="subappID">Subapp ID.</param>
        void pushSubapp(string subappID);

        /// <summary>
        /// Pushes a subapp onto the subapp stack and runs runWhenDone when finished. This
        /// version keeps the task running on its own thread.
        /// </summary>
        /// <param name="subappID">Subapp ID.</param>
        /// <param name="runWhenDone">Task to perform when subapp is done.</param>
        void pushSubapp(string subappID, Action runWhenDone);

        /// <summary>
        /// Pops the subapp off the stack when needed.
        /// </summary>
        /// <remarks>
        /// This may not be called from within the GuiThread because it destroys the subapp on
        /// the stack while it's running. This happens when the user does a navigation
        /// operation in the subapp, forcing the modal dialog to disappear.
        /// popSubapp() can be called from another, non-GuiThread thread.
        /// </remarks>
        void popSubapp();

    }
}
