/*
 * Marks classes as validatable; usable only on classes.
 */
using System;

namespace Microsoft.Extensions.Validation.Embedded;

[AttributeUsage(AttributeTargets.Class)]
internal sealed class ValidatableTypeAttribute : Attribute;
