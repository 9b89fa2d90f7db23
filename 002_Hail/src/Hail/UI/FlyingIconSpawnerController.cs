/*
 * Spawns a capped number of icon copies around the spawner's position and tweens each one to a
 * target, while an amount label shows the full "+N". SpawnObjects picks the icon count from
 * Ranges, moves the spawner to the origin and starts the routine. The routine clones one template
 * icon, launches the tweens at an interval, then waits once more before onComplete.
 */
using System;
using System.Collections;
using TMPro;
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class FlyingIconSpawnerController : MonoBehaviour
    {
        [Serializable]
        public class Range
        {
            public int Spawn;
            
            /// <summary>
            /// Min and Max are inclusive; left at -1, a range matches only an amount of -1.
            /// </summary>
            public int Min = -1;
            
            public int Max = -1;
        }
        
        public Transform Container;
        public int DefaultMaxAmount = 20;
        public Range[] Ranges;
        
        public Animation AmountAnimation;
        public TextMeshProUGUI Text;
        
        public float AnimTime = 1f;
        public float Interval;

        private int _textAmount = 1;
        private int _amountToSpawn = 1;

        private Vector3 _targetPos;

        /// <summary>
        /// The first range containing amount wins, and with none, amount itself is returned: a
        /// range {Spawn 5, Min 10, Max 99} turns 50 into 5, while an unmatched 300 stays 300 until
        /// SpawnObjects clamps it to DefaultMaxAmount.
        /// </summary>
        private int GetAmountToSpawn(int amount)
        {
            for (var i = 0; i < Ranges.Length; i++)
            {
                var range = Ranges[i];
                if (amount >= range.Min && amount <= range.Max)
                {
                    amount = range.Spawn;
                    break;
                }
            }
            
            return amount;
        }

        public int SpawnObjects(int amount, Vector3 origin, Vector3 target, string spriteAssetPath, Action onObjectAnimationComplete = null, Action onComplete = null, float timeOverride = -1f, float interval = -1f, string objectType = "")
        {
            _textAmount = amount;
            _amountToSpawn = GetAmountToSpawn(amount);
            _amountToSpawn = Mathf.Clamp(_amountToSpawn, 0, DefaultMaxAmount);

            transform.position = origin;

            _targetPos = target;

            // Overrides are written into the fields, so they also apply to later calls that pass
            // none.
            if (timeOverride > 0f)
            {
                AnimTime = timeOverride;
            }

            if (interval > 0f)
            {
                Interval = interval;
            }

            StartCoroutine(SpawnObjectsRoutine(spriteAssetPath, onObjectAnimationComplete, onComplete, objectType));

            // The returned icon count tells callers how many per-icon callbacks to expect.
            return _amountToSpawn;
        }

        private IEnumerator SpawnObjectsRoutine(string spriteAssetPath, Action onObjectAnimationComplete, Action onComplete, string objectType)
        {
            Text.text = "+" + _textAmount;

            AmountAnimation.Play();

            var prefabPath = "Hail/0.0_Global/FlyingObjects/FlyingObject" + objectType;
            var prefab = UIPrefabsManager.Load<FlyingIcon>(prefabPath);
            if (prefab.Icon != null)
            {
                prefab.Icon.sprite = UIPrefabsManager.LoadSprite(spriteAssetPath);
            }

            prefab.transform.SetParent(Container, false);
            // The loaded instance serves as a hidden template; clones made from it keep the sprite
            // set above.
            prefab.gameObject.SetActive(false);

            for (var i = 0; i < _amountToSpawn; i++)
            {
                var go = Instantiate(prefab, Container, false);

                var pos = go.transform.position;
                // Each clone is offset by up to half a world unit on x and y so the icons do not
                // stack.
                pos.x = pos.x + UnityEngine.Random.Range(-0.5f, 0.5f);
                pos.y = pos.y + UnityEngine.Random.Range(-0.5f, 0.5f);
                go.transform.position = pos;

                go.gameObject.SetActive(true);

                LeanTween.move(go.gameObject, _targetPos, AnimTime).setEase(go.EaseCurve).setOnComplete(() =>
                {
                    if (onObjectAnimationComplete != null)
                    {
                        onObjectAnimationComplete();
                    }

                    go.Remove();
                });

                if (Interval > 0)
                {
                    yield return new WaitForSeconds(Interval);
                }
                else
                {
                    yield return null;
                }
            }

            // The last tween began before the final interval wait, so this further AnimTime plus
            // Interval outlasts it.
            yield return new WaitForSeconds(AnimTime + Interval);

            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
