namespace shared_base
{
    /**
     * Dradavex apps should implement this interface for loading their starting page.
     * Dradavex frameworks depend on Dradavex apps to implement this interface.
     **/
    public interface DradavexApp
    {

    	/**
    	 * This calls the current app and gets it to run the code to reload the
    	 * main model.
    	 * **/
    	void loadDradavexApp();
    }

}
