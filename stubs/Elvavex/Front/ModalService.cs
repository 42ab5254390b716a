// Stand-in for the CMS framework (Elvavex): modal dialogs (messages, confirmations, progress) shown by ModalHost.
namespace Elvavex.Web.Components;

public enum ModalButtonType { Yes, No, Close }

public enum MessageLevel { Info, Success, Error }

public interface IProgressControl
{
    /// <summary>Total -1: length unknown.</summary>
    Task Init(int total, int current);
    Task Finish();
}

/// <summary>One open dialog.</summary>
public class ModalItem
{
    public MessageLevel Level { get; init; }
    public string Title { get; init; } = "";
    public string? Message { get; init; }
    /// <summary>Message is markup (false for exception texts).</summary>
    public bool IsMarkup { get; init; } = true;
    public ModalButtonType[] Buttons { get; init; } = [ModalButtonType.Close];
    /// <summary>Called with the button pressed; true closes the dialog.</summary>
    public Func<ModalButtonType, Task<bool>>? Callback { get; init; }
    public bool IsProgress { get; init; }
    public int ProgressTotal { get; internal set; } = -1;
    public int ProgressCurrent { get; internal set; }
}

/// <summary>Scoped: the dialogs of one circuit; ModalHost renders them and reports the buttons.</summary>
public class ModalService
{
    private readonly List<ModalItem> items = new();

    public event Action? Changed;

    public IReadOnlyList<ModalItem> Items { get { lock (items) return items.ToList(); } }
    public bool SystemLoading { get; private set; }

    public Task ShowMessageAsync(string title, string message, Func<Task<bool>> onClose)
        => show(new ModalItem { Title = title, Message = message, Callback = onClose == null ? null : _ => onClose() });

    /// <summary>A message closing itself after <paramref name="timeoutMs"/> (0: stays).</summary>
    public Task ShowMessageAsync(MessageLevel level, string title, string? message, bool closeButton, int timeoutMs)
    {
        var item = new ModalItem { Level = level, Title = title, Message = message, Buttons = closeButton ? [ModalButtonType.Close] : [] };
        if (timeoutMs > 0) _ = Task.Delay(timeoutMs).ContinueWith(_ => remove(item));
        return show(item);
    }

    public Task ShowExceptionAsync(Exception exception)
        => show(new ModalItem { Level = MessageLevel.Error, Title = "Chyba", Message = exception.Message, IsMarkup = false });

    public Task ShowConfirmAsync(string title, string message, Func<ModalButtonType, Task<bool>> callback)
        => show(new ModalItem { Title = title, Message = message, Buttons = [ModalButtonType.Yes, ModalButtonType.No], Callback = callback });

    public async Task<IProgressControl> ShowProgressAsync(string title)
    {
        var item = new ModalItem { Title = title, IsProgress = true, Buttons = [] };
        await show(item);
        return new ProgressControl(this, item);
    }

    /// <summary>Closes the top dialog as if <paramref name="button"/> was pressed.</summary>
    public Task CloseAsync(ModalButtonType button)
    {
        ModalItem? top;
        lock (items) top = items.LastOrDefault();
        return top == null ? Task.CompletedTask : PressAsync(top, button);
    }

    /// <summary>Runs the dialog's callback; closes the dialog unless the callback answers false.</summary>
    public async Task PressAsync(ModalItem item, ModalButtonType button)
    {
        if (item.Callback == null || await item.Callback(button)) remove(item);
    }

    public Task ShowSystemLoading() { SystemLoading = true; Changed?.Invoke(); return Task.CompletedTask; }

    public Task HideSystemLoading() { SystemLoading = false; Changed?.Invoke(); return Task.CompletedTask; }

    private Task show(ModalItem item)
    {
        lock (items) items.Add(item);
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    private void remove(ModalItem item)
    {
        bool removed;
        lock (items) removed = items.Remove(item);
        if (removed) Changed?.Invoke();
    }

    internal void Update() => Changed?.Invoke();

    private sealed class ProgressControl(ModalService service, ModalItem item) : IProgressControl
    {
        public Task Init(int total, int current)
        {
            item.ProgressTotal = total;
            item.ProgressCurrent = current;
            service.Update();
            return Task.CompletedTask;
        }

        public Task Finish()
        {
            item.ProgressCurrent = item.ProgressTotal;
            service.Update();
            return Task.CompletedTask;
        }
    }
}
