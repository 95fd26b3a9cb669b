/*
 * Draws one module or widget from a list. Both public methods pass the item's Weight to Pick,
 * which rolls below the total weight and walks the list until the roll goes negative.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvcCms.Data.Entities;

namespace MvcCms.Service.Code
{
    //picks an item at random, each with a chance in proportion to its weight
    public static class WeightedContentManager
    {
        private static readonly Random Random = new Random();

        public static WeightedContentModule GetNextRandomModuleWithWeightedRatio(List<WeightedContentModule> modules)
        {
            return Pick(modules, module => module.Weight);
        }

        public static WeightedContentWidget GetNextRandomWidgetWithWeightedRatio(List<WeightedContentWidget> widgets)
        {
            return Pick(widgets, widget => widget.Weight);
        }

        private static T Pick<T>(List<T> items, Func<T, int> weight) where T : class
        {
            int roll;
            // Random is not thread-safe, so the shared instance is locked.
            lock (Random)
            {
                // With weights 1 and 3 the total is 4; a roll of 2 becomes 1 after the first item,
                // then -2, so the second item is chosen.
                roll = Random.Next(items.Sum(weight));
            }
            foreach (var item in items)
            {
                roll -= weight(item);
                if (roll < 0)
                    return item;
            }
            // Reached when the list is empty or every weight is 0.
            return null;
        }
    }
}
