using System.Runtime.CompilerServices;

// The tests reach the terminal's internal classes (PresetManager and others).
[assembly: InternalsVisibleTo("Jalbevio.Tests")]
