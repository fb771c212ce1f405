namespace JSFFileViewer
{
    /// <summary>
    /// Callback that JSFUtils reports its reading errors to
    /// </summary>
    /// <param name="aErrorMessage">Text of the error</param>
    public delegate void ReportErrorHandler(string aErrorMessage);
}
