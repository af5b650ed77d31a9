using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using ObreNia.Desktop.Models;

namespace ObreNia.Desktop.ViewModels.Common;

/// <summary>
/// Common state and lifecycle for the screens that back a navigable page.
/// </summary>
public abstract partial class PageViewModel : ViewModelBase, IDisposable
{
	protected PageViewModel(AppServices services)
	{
		Services = services;
	}

	protected AppServices Services { get; }

	public abstract string Title { get; }

	public virtual string? Description => null;

	[ObservableProperty]
	private bool _isLoading;

	[ObservableProperty]
	private string? _errorMessage;

	/// <summary>
	/// HasError is computed, so it must be raised by hand whenever ErrorMessage changes.
	/// </summary>
	partial void OnErrorMessageChanged(string? value) => OnPropertyChanged(nameof(HasError));

	public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

	public virtual Task ActivateAsync() => Task.CompletedTask;

	public virtual void Deactivate()
	{
	}

	public virtual void Dispose()
	{
	}

	/// <summary>
	/// The loader returns the error text to show, or null on success, so each load clears a
	/// previous error; IsLoading is reset even when the loader throws.
	/// </summary>
	protected async Task LoadAsync(Func<Task<string?>> loader)
	{
		IsLoading = true;
		try
		{
			ErrorMessage = await loader();
		}
		finally
		{
			IsLoading = false;
		}
	}

	/// <summary>
	/// Returns whether the outcome succeeded; on failure it shows an error toast with the outcome's
	/// message unless toast is false, or silentNotFound is set and the record is gone (HTTP 404).
	/// </summary>
	protected bool Check<T>(ApiOutcome<T> outcome, bool toast = true, bool silentNotFound = false)
	{
		if (outcome.IsSuccess)
			return true;
		if (toast && !(silentNotFound && outcome.StatusCode == 404))
			Services.Toasts.Error("İşlem tamamlanamadı", outcome.Error);
		return false;
	}
}
