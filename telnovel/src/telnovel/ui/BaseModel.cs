/*
 * Lazily creates one shared BaseModel on first access to Instance, and that object in turn lazily
 * creates one ImportModule and returns it on every later ImportCatalog read.
 */
namespace telnovel.ui
{
    public class BaseModel
    {
        #region Singleton Implementation
        private static BaseModel _instance;

        public static BaseModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BaseModel();
                }

                return _instance;
            }
        }
        #endregion

        private ImportModule _importCatalog;
        public ImportModule ImportCatalog
        {
            get
            {
                _importCatalog = _importCatalog ?? new ImportModule();
                return _importCatalog;
            }
        }
    }
}
