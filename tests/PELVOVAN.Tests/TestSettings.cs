using Xunit;

// The configuration files and the SQL CE database of the process sit beside the assemblies and are
// shared by the whole process: test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
