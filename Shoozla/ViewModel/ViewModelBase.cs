/*
 * Base for view models. It raises PropertyChanged and RequestClose, keeps a dispatcher for
 * marshalling work to the UI thread, can attach a window to its owner, and detects whether the
 * code is running in a designer.
 */
namespace Shoozla.ViewModel {
  using System;
  using System.Windows;
  using System.Diagnostics;
  using System.ComponentModel;
  using System.Windows.Threading;
  using System.Windows.Controls;

  public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable, IRequestCloseViewModel {
    private static bool? _isInDesignMode;
    /// <summary>
    /// Holds the owner window's dispatcher when an owner is given, otherwise the dispatcher of the
    /// constructing thread.
    /// </summary>
    protected Dispatcher DispatcherUIThread;

    public UserControl CurrentView {
      get { return _currentView; }
      set {
        if (_currentView != value) {
          _currentView = value;
          OnPropertyChanged("CurrentView");
        }
      }
    }

    public Window View { get; private set; }

    UserControl _currentView;

    protected ViewModelBase() {
      // Captured from the constructing thread, so it is the UI dispatcher only when the object is
      // created on the UI thread.
      DispatcherUIThread = Dispatcher.CurrentDispatcher;
    }

    public ViewModelBase(Window view, Window owner) {
      if (owner != null) {
        DispatcherUIThread = owner.Dispatcher;
      } else {
        DispatcherUIThread = Dispatcher.CurrentDispatcher;
      }
      // A null view leaves View null and sets no owner.
      if (view != null) {
        View = view;
        View.Owner = owner;
      }
    }

    /// <summary>
    /// UI commands are disabled while AppModel.IsAppWorking is true.
    /// </summary>
    protected virtual Boolean CanExecuteUI() {
      return (!AppModel.IsAppWorking);
    }

    public virtual string DisplayName { get; protected set; }

    [Conditional("DEBUG")]
    [DebuggerStepThrough]
    public void VerifyPropertyName(string propertyName) {
      // Verify that the property name matches a real, 
      // public, instance property on this object.
      if (TypeDescriptor.GetProperties(this)[propertyName] == null) {
        string msg = "Invalid property name: " + propertyName;

        // The base property is never assigned here, so it stays false and a bad name is ignored
        // unless a subclass overrides it.
        if (this.ThrowOnInvalidPropertyName)
          throw new Exception(msg);
      }
    }

    protected virtual Boolean ThrowOnInvalidPropertyName { get; private set; }

    public static bool IsInDesignModeStatic {
      get {
        // Computed once and cached in a static field for all instances.
        if (!_isInDesignMode.HasValue) {
          var prop = DesignerProperties.IsInDesignModeProperty;
          _isInDesignMode
              = (bool)DependencyPropertyDescriptor
                  .FromProperty(prop, typeof(FrameworkElement))
                  .Metadata.DefaultValue;

          // Also counts as design mode when the host process name starts with "devenv".
          if (!_isInDesignMode.Value
            && Process.GetCurrentProcess().ProcessName.StartsWith("devenv", StringComparison.Ordinal))
            _isInDesignMode = true;
        }

        return _isInDesignMode.Value;
      }
    }

    public bool IsInDesignMode {
      get { return IsInDesignModeStatic; }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName) {
      // Copying the handler to a local means a subscriber removed between the null check and the
      // call cannot cause a null invocation.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) {
        var e = new PropertyChangedEventArgs(propertyName);
        handler(this, e);
      }
    }

    public event EventHandler RequestClose;

    protected void OnRequestClose() {
      EventHandler handler = RequestClose;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// Only calls the OnDispose hook; the base hook does nothing.
    /// </summary>
    public void Dispose() {
      OnDispose();
    }

    protected virtual void OnDispose() {
    }
  }

  
}
