/*
 * Checks that DestroyAfter with time 0.5 keeps its object through 20 engine steps and has removed
 * it by step 40.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EffectsTests
{
	[Fact]
	public void DestroyAfterRemovesItsObjectOnceItsTimeHasPassed()
	{
		Engine.Reset();
		var go = new GameObject("Spark");
		go.AddComponent<Destroyer>();
		go.AddComponent<DestroyAfter>().time = 0.5f;

		Engine.Step(20);
		Assert.True(go != null);
		Engine.Step(20);
		Assert.True(go == null);
	}
}
