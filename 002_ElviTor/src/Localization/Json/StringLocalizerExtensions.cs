/*
 * Looks up the key named by the lambda's member, so x => x.Title looks up "Title".
 */
using System;
using System.Linq.Expressions;
using Microsoft.Extensions.Localization;

namespace Localization.Json
{
    public static class StringLocalizerExtensions
    {
        public static LocalizedString GetString<TResource>(this IStringLocalizer stringLocalizer, Expression<Func<TResource, string>> propertyExpression)
            => stringLocalizer[(propertyExpression.Body as MemberExpression).Member.Name];
    }
}
