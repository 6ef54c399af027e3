/*
 * Turns the owning monster into a rolling ball while a parent CompositeDurationAbility runs.
 * During that time it gets a forward boost and a different physics layer, and StopLogic restores
 * the layer. Start needs this object's direct parent to be the composite, and the composite's
 * parent to hold an InverseCompositeDurationAbilityWrapper. The wrapper supplies the crawler and
 * ball models. Without them, the ball visuals are skipped while the boost and layer changes still
 * apply. A death handler stops the ball's spinning particles.
 */
using CobraNewtonsoft.Json;
using UnityEngine;
using Beebyte.Obfuscator;
using Assets.Scripts.AbilityModels;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Units;

namespace Assets.Scripts.Abilities
{
	[Skip, JsonObject(MemberSerialization.OptIn)]
	public class CrawlballAbility : BaseMonsterAbility
	{
		[JsonProperty, SerializeField]
		private float _ballSpeedMultiplier = 2f;

		/// <summary>
		/// Its AbilityDuration sets how long the forward boost lasts.
		/// </summary>
		private CompositeDurationAbility _parent;
		private CrawlerModel _crawlerModel;
		private BaseCrawlerBallAbilityModel _crawlBallAbilityModel;


		protected override void Start()
		{
			base.Start();
			if (transform.parent == null)
			{
				Debug.LogError("CrawlballAbility expects to be nested under a CompositeDurationAbility!");
				return;
			}

			// Only the direct parent is checked, unlike the ancestor search in the composite's
			// Start.
			_parent = transform.parent.GetComponent<CompositeDurationAbility>();

			if (_parent == null)
			{
				Debug.LogError("CrawlballAbility expects to be nested under a CompositeDurationAbility!");
				return;
			}
			if (OwningBaseUnit != null && OwningBaseUnit.Damageable != null)
			{
				// Unsubscribed in OnMonsterDied.
				OwningBaseUnit.Damageable.Died += OnMonsterDied;
			}
			InitializeModels();
		}

		private void InitializeModels()
		{
			// Climbs from _parent, so this runs only after _parent was found. If no wrapper is
			// there, both models stay null.
			var crawler = _parent.transform.parent.GetComponent<InverseCompositeDurationAbilityWrapper>();
			if (crawler != null)
			{
				_crawlerModel = (crawler.OwningBaseUnit.VisualController.BaseUnitModel as CrawlerModel);
				_crawlBallAbilityModel = crawler.BaseAbilityModel as BaseCrawlerBallAbilityModel;
				if (_crawlBallAbilityModel != null)
				{
					_crawlBallAbilityModel.Initialize(OwnerMonster.VisualController.ModelAnimator);
				}
			}
		}

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			// Ball visuals run only on clients. _crawlerModel comes from the same wrapper lookup
			// that set the ball model.
			if (_crawlBallAbilityModel != null && isClient)
			{
				_crawlBallAbilityModel.PlayBallEnter();
				_crawlBallAbilityModel.SetGroundClippingPlane(_crawlerModel.GroundClippingPlaneTransform);
			}
			// The boost runs on every peer and lasts exactly the parent composite's duration.
			OwnerMonster.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.ForwardBoosters,
				_parent.AbilityDuration, _ballSpeedMultiplier);

			(OwnerMonster).gameObject.SetLayerRecursively(17);
		}

		public override void StopLogic(bool isFirstExecution)
		{
			base.StopLogic(isFirstExecution);
			// Particles stop on every peer; the exit animation plays only on clients.
			if (_crawlBallAbilityModel != null)
			{
				_crawlBallAbilityModel.StopSpinningParticleSystems();
				if (isClient)
				{
					_crawlBallAbilityModel.PlayBallExit();
				}
			}

			(OwnerMonster).gameObject.SetLayerRecursively(8);
		}

		/// <summary>
		/// Left empty because the client visuals start inside ActivateLogic under isClient.
		/// </summary>
		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{

		}

		protected override void DeactivateClientEffects()
		{
			base.DeactivateClientEffects();
			if (_crawlBallAbilityModel != null)
			{
				_crawlBallAbilityModel.StopSpinningParticleSystems();
			}
		}

		private void OnMonsterDied(Damageable damageable)
		{
			// Removes the handler, so each subscription is handled at most once.
			if (OwningBaseUnit != null && OwningBaseUnit.Damageable != null)
			{
				OwningBaseUnit.Damageable.Died -= OnMonsterDied;
			}

			if (_crawlBallAbilityModel != null)
			{
				_crawlBallAbilityModel.StopSpinningParticleSystems();
			}
		}
	}
}
