/*
 * Spawns a unit from a card in the opposing player's loadout. Cards with CardType 4 are left out,
 * and one of the rest is chosen from AgentIndex. The spawn level comes from the attacker's
 * LevelCommon, LevelRare, LevelEpic or LevelLegendary to match the card's rarity, and any other
 * rarity uses level 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELNEZA.Simulation{

    [AICommandsAttribute("SPAWN_RAND_OP_CARD", AICommandCategory.PROGRAM)]
    public class AICommand_SpawnRandomOpponentCard: AICommandBase{

        public AICommand_SpawnRandomOpponentCard(){

        }

        public override AIRegisters Execute(AIRegisters reg)
        {
            // 1 - reg.Slot picks the other of the two players.
            AICardLoadout sourceDeck = AISystem.Instance.CurrentState.players[1-reg.Slot].cardLoadout;
            List<AICardData> cards = new List<AICardData>();
            for(int i=0; i<sourceDeck.Cards.Count; i++){
                if(sourceDeck.Cards[i].Model.CardType == 4) continue;
                cards.Add(sourceDeck.Cards[i]);
            }

            // AgentIndex modulo the count gives a deterministic choice. An empty filtered list
            // spawns nothing.
            if(cards.Count == 0) return reg;
            // e.g. AgentIndex 7 with 3 eligible cards picks index 1.
            int index = AISystem.Instance.AgentIndex % cards.Count;
            if(index>=cards.Count) index = cards.Count - 1;
            AICardData targetCardData = cards[index];

            // A null card entry spawns nothing.
            if(targetCardData == null) return reg;

            int output = 1;
            switch(targetCardData.Model.Rarity){
                case (int)AIData.cardRarities.COMMON:
                    output = (int)reg.Data.LevelCommon;
                    break;
                case (int)AIData.cardRarities.RARE:
                    output = (int)reg.Data.LevelRare;
                    break;
                case (int)AIData.cardRarities.EPIC:
                    output = (int)reg.Data.LevelEpic;
                    break;
                case (int)AIData.cardRarities.LEGENDARY:
                    output = (int)reg.Data.LevelLegendary;
                    break;
            }

            AIConfig_Spawn config = new AIConfig_Spawn(reg, output, targetCardData);

            // Unlike the other spawn commands, this one sends no CREATE_UNIT event.
            if(config != null && config.AgentDatas.Count>0){

                SpawnUnitsAISystemCommand command = new SpawnUnitsAISystemCommand(config, AISystem.Instance, string.Format("{0}", reg.AgentID));
                AISystem.Instance.AddAISystemCommand(command);

            }

            return reg;
        }
    }
}
