// Die Engine-Stand-in hält globalen Zustand (Szenen, Objekte, Zeit): Tests laufen nacheinander.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
