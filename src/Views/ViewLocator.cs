/*
 * Finds a view for a view model by scanning this assembly for a Control in a Views namespace whose
 * name swaps ViewModel for View. The result of that scan, found or not, is cached per view model
 * type.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using ObreNia.Desktop.ViewModels;

namespace ObreNia.Desktop.Views;

/// <summary>
/// Given a view model, returns the corresponding view if possible.
/// </summary>
public sealed class ViewLocator : IDataTemplate
{
    /// <summary>
    /// Keyed by view model type; a miss is stored as null, so the assembly is scanned at most once
    /// per type.
    /// </summary>
    private static readonly Dictionary<Type, Type> Cache = new();

    public bool Match(object? data) => data is ViewModelBase;

    public Control Build(object? data)
    {
        // Null data gives a null control despite the non-nullable return type.
        if (data is null)
            return null!;

        var vmType = data.GetType();
        if (!Cache.TryGetValue(vmType, out var viewType))
        {
            // --- Sadece Views namespace’i altından Control olanları ara ---
            var name = vmType.Name.Replace("ViewModel", "View");

            // For example, OrdersViewModel looks for a type named OrdersView; FirstOrDefault takes
            // the first match in GetTypes order.
            viewType = typeof(ViewLocator).Assembly
                .GetTypes()
                .FirstOrDefault(t =>
                    t.Name == name
                    && typeof(Control).IsAssignableFrom(t)
                    // Sadece Views ve alt klasörleri
                    && (t.Namespace?.StartsWith("ObreNia.Desktop.Views") ?? false));

            Cache[vmType] = viewType!;
        }

        if (viewType is not null)
        {
            // CreateInstance needs a public parameterless constructor on the view type.
            return (Control)Activator.CreateInstance(viewType)!;
        }

        // Shown when no view matched, naming the view model type.
        return new TextBlock { Text = $"Görünüm bulunamadı: {vmType.Name}" };
    }
}
