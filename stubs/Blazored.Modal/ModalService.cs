// Stand-in for the Blazored.Modal package, which the NuGet registry does not serve: only the
// members that the recovery tool calls, written from those calls.
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Blazored.Modal.Services
{
    /// <summary>
    /// Opens a component in the dialog that CascadingBlazoredModal shows over the page.
    /// </summary>
    public interface IModalService
    {
        ModalReference Show<T>(string title, ModalParameters parameters) where T : IComponent;
    }
}

namespace Blazored.Modal
{
    /// <summary>
    /// Parameters handed to the component shown in the dialog, by parameter name.
    /// </summary>
    public class ModalParameters : Dictionary<string, object>
    {
    }

    /// <summary>
    /// One opened dialog; Result completes when the dialog is closed.
    /// </summary>
    public class ModalReference
    {
        private readonly TaskCompletionSource _closed = new(TaskCreationOptions.RunContinuationsAsynchronously);

        internal ModalReference(Type componentType, string title, ModalParameters parameters)
        {
            ComponentType = componentType;
            Title = title;
            Parameters = parameters;
        }

        internal Type ComponentType { get; }
        internal string Title { get; }
        internal ModalParameters Parameters { get; }

        public Task Result => _closed.Task;

        internal void Close() => _closed.TrySetResult();
    }

    internal class ModalService : IModalService
    {
        internal event Action<ModalReference>? Shown;

        public ModalReference Show<T>(string title, ModalParameters parameters) where T : IComponent
        {
            var modalReference = new ModalReference(typeof(T), title, parameters);
            Shown?.Invoke(modalReference);
            return modalReference;
        }
    }

    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// One modal service per circuit, shared by its pages and its CascadingBlazoredModal.
        /// </summary>
        public static IServiceCollection AddBlazoredModal(this IServiceCollection services)
        {
            return services.AddScoped<IModalService, ModalService>();
        }
    }
}
