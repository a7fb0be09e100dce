namespace ElviTor.Component.IComponents
{
    /// <summary>
    /// A shared object that holds resources and must be closed.
    /// </summary>
    public interface IBaseObject
    {
        void Close();

        /// <summary>
        /// Closes the object; false when closing failed.
        /// </summary>
        bool TryClose()
        {
            try
            {
                Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
