/*
 * Polls the API every ten seconds, and once at Start, for pending announcements, and shows each
 * unseen one as a dialog, one at a time. PollAsync puts new items at the front of a shared queue
 * and starts PumpAsync. PumpAsync drains the queue, while the _showing flag keeps a second pump
 * from starting. Dispose sets _stopped to end both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Services.UI;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.Services;

/// <summary>
/// Checks for announcements while the application is open and shows each
/// new one in turn, newest first.
/// </summary>
public sealed class AnnouncementWatcher : IDisposable
{
	private readonly AppServices _services;
	private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(10) };
	private readonly HashSet<Guid> _known = [];
	private readonly Queue<AnnouncementDto> _queue = new();
	private bool _showing;
	private bool _stopped;

	public AnnouncementWatcher(AppServices services)
	{
		_services = services;
		_timer.Tick += async (_, _) => await PollAsync();
	}

	public void Start()
	{
		_timer.Start();
		_ = PollAsync();
	}

	private async Task PollAsync()
	{
		if (_stopped)
			return;

		var pending = await _services.Api.GetPendingAsync();
		if (!pending.IsSuccess)
			return;

		// Add returns false for an id already known, so each id passes once, even when it repeats
		// within one response.
		var fresh = pending.Value!
			.Where(x => _known.Add(x.Id))
			.OrderBy(x => x.CreatedAtUtc)
			.ToList();
		if (fresh.Count == 0)
			return;

		NotificationSound.Play();
		var stillOwed = _queue.ToList();
		_queue.Clear();
		// The list is reversed so the newest fresh item comes first, ahead of items still waiting
		// from earlier polls.
		foreach (var item in fresh.Reverse<AnnouncementDto>().Concat(stillOwed))
			_queue.Enqueue(item);

		_ = PumpAsync();
	}

	private async Task PumpAsync()
	{
		if (_showing)
			return;

		_showing = true;
		try
		{
			while (!_stopped && _queue.TryDequeue(out var announcement))
			{
				await _services.Dialogs.ShowAsync(new AnnouncementDialogViewModel(announcement, _services));
				var recorded = await _services.Api.MarkSeenAsync([announcement.Id]);
				if (!recorded.IsSuccess)
					_known.Remove(announcement.Id);
				await Task.Delay(300);
			}
		}
		finally
		{
			_showing = false;
		}
	}

	public void Dispose()
	{
		_stopped = true;
		_timer.Stop();
	}
}
