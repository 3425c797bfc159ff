/*
 * Holds one SimpleInjector container, shared by the whole process and built on first access.
 */
using System;
using System.Runtime.CompilerServices;
using SimpleInjector;


namespace TELTATRO.CRUD.Core;

public class Container
{
    public static global::SimpleInjector.Container Instance => lazy.Value;
    private Container() { }
    /// <summary>
    /// Lazy's default mode is thread-safe, so threads that read Instance at the same moment still
    /// share one container.
    /// </summary>
    private static readonly Lazy<global::SimpleInjector.Container> lazy = new Lazy<global::SimpleInjector.Container>(() => new global::SimpleInjector.Container());
}
