// Stand-in of the ReSharper host: action handlers and the data context they read.
using System;
using System.Collections.Generic;
using JetBrains.ReSharper.ActionManagement;
using JetBrains.ReSharper.Editor;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.TextControl;

namespace JetBrains.ReSharper.ActionManagement
{
  public sealed class DataConstant<T> where T : class
  {
    public DataConstant(string name) { Name = name; }
    public string Name { get; }
  }

  public interface IDataContext
  {
    T GetData<T>(DataConstant<T> constant) where T : class;
  }

  public class DataContext : IDataContext
  {
    private readonly Dictionary<object, object> data_ = new Dictionary<object, object>();
    public T GetData<T>(DataConstant<T> constant) where T : class => data_.TryGetValue(constant, out object value) ? (T)value : null;
    public DataContext Put<T>(DataConstant<T> constant, T value) where T : class { data_[constant] = value; return this; }
  }

  public class ActionPresentation { }

  public delegate bool DelegateUpdate();

  public delegate void DelegateExecute();

  public interface IActionHandler
  {
    bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate);
    void Execute(IDataContext context, DelegateExecute nextExecute);
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class ActionHandlerAttribute : Attribute
  {
    public ActionHandlerAttribute(string actionId) { ActionId = actionId; }
    public string ActionId { get; }
  }
}

namespace JetBrains.ReSharper
{
  public static class DataConstants
  {
    public static readonly DataConstant<ISolution> SOLUTION = new DataConstant<ISolution>("SOLUTION");
    public static readonly DataConstant<ITextControl> TEXT_CONTROL = new DataConstant<ITextControl>("TEXT_CONTROL");
    public static readonly DataConstant<IDocument> DOCUMENT = new DataConstant<IDocument>("DOCUMENT");
    public static readonly DataConstant<DocumentOffset> DOCUMENT_OFFSET = new DataConstant<DocumentOffset>("DOCUMENT_OFFSET");
  }
}
