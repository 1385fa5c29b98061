using System;

namespace HNote.Shared
{
    /// <summary>
    /// Shows validation messages under a title; dispose the result to dismiss them.
    /// </summary>
    public interface IValidationDialog
    {
        IDisposable Toast(string title, string message);
    }
}
