namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// Represents a generic "parameterless" event handler that callbacks up to the UI thread.
    /// </summary>
    public delegate void ProtectedEventHandler();

    /// <summary>
    /// Represents a generic event handler that callbacks up to the UI thread and takes a single parameter of the specified type.
    /// </summary>
    /// <typeparam name="Param">The type of the single parameter.</typeparam>
    /// <param name="param">The param.</param>
    public delegate void ProtectedEventHandler<Param>(Param param);

    /// <summary>
    /// Represents a generic event handler that callbacks up to the UI thread and takes two parameters of the specified type.
    /// </summary>
    /// <typeparam name="Param1">The type of the first parameter.</typeparam>
    /// <typeparam name="Param2">The type of the second parameter.</typeparam>
    /// <param name="param1">The first param.</param>
    /// <param name="param2">The second param.</param>
    public delegate void ProtectedEventHandler<Param1, Param2>(Param1 param1, Param2 param2);

    /// <summary>
    /// Represents a generic event handler that callbacks up to the UI thread and takes three parameters of the specified type.
    /// </summary>
    /// <typeparam name="Param1">The type of the first parameter.</typeparam>
    /// <typeparam name="Param2">The type of the second parameter.</typeparam>
    /// <typeparam name="Param3">The type of the third parameter.</typeparam>
    /// <param name="param1">The first param.</param>
    /// <param name="param2">The second param.</param>
    /// <param name="param3">The third param.</param>
    public delegate void ProtectedEventHandler<Param1, Param2, Param3>(Param1 param1, Param2 param2, Param3 param3);

    /// <summary>
    /// Represents a generic event handler that callbacks up to the UI thread and takes four parameters of the specified type.
    /// </summary>
    /// <typeparam name="Param1">The type of the first parameter.</typeparam>
    /// <typeparam name="Param2">The type of the second parameter.</typeparam>
    /// <typeparam name="Param3">The type of the third parameter.</typeparam>
    /// <typeparam name="Param4">The type of the fourth parameter.</typeparam>
    /// <param name="param1">The first param.</param>
    /// <param name="param2">The second param.</param>
    /// <param name="param3">The third param.</param>
    /// <param name="param4">The fourth param.</param>
    public delegate void ProtectedEventHandler<Param1, Param2, Param3, Param4>(Param1 param1, Param2 param2, Param3 param3, Param4 param4);
}
