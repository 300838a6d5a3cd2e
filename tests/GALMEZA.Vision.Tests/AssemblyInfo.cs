using Xunit;

// libgdiplus is not safe when tests use GDI+ from several threads at once (it aborts in libpng): run tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
