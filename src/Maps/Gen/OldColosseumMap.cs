using UnityEngine;
using HarmonyLib;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using Photon.Pun;
using System.Linq;

namespace StandverseCards.Maps.Gen {
// Menu key "old_colosseum". Generated from 1620x911 ref. Do not edit.
[MapKitData]
internal static class OldColosseumMap {
    internal static MapKitMap Build() {
        var M = new MapKitMap { Key="old_colosseum",
                Id = "dalvovik.sv.old_colosseum.v7",
                Name = "Colosseum",
                DressId = null,
                WidthPx = 1620, HeightPx = 911, ViewportPx = 911,
                ObjectCount = 46,
                RefObject = 0, RefX = -10.8619f, RefY = -7.8679f,
                HideThemeParticles = true,
                PadColor = MK.C(3534110975),
        };
        M.Pieces = new[] {
            MK.P(0,-10.8619f,-7.8679f,2.7602f,1.0000f,-25.0796f,null,true),
            MK.P(0,-10.7772f,-7.6867f,2.0000f,0.6000f,-25.0796f,null,true),
            MK.P(0,-9.9000f,-12.4250f,4.2000f,8.8500f,0f,null,true),
            MK.P(0,0f,-14.6250f,15.6000f,4.4500f,0f,null,true),
            MK.P(0,-4.5000f,-8.4250f,1.0000f,0.8500f,0f,null,true),
            MK.P(0,-3.5000f,-8.4250f,1.0000f,0.8500f,0f,null,true),
            MK.P(0,-2.5000f,-8.4250f,1.0000f,0.8500f,0f,null,true),
            MK.P(0,0f,-10.2000f,4.0000f,4.4000f,0f,new MapKitKey[] {MK.K(0f,-10.2f,4f,4.4f,0f,1f,0),MK.K(0f,-10.2f,4f,4.4f,0f,3f,0),MK.K(0f,-14.6f,4f,4.4f,0f,1.6f,3),MK.K(0f,-14.6f,4f,4.4f,0f,2.4f,0),MK.K(0f,-10.2f,4f,4.4f,0f,1.6f,3)},true),
            MK.P(0,-21.0000f,-10.2250f,18.0000f,13.2500f,0f,null,true),
            MK.P(0,-12.4250f,-3.1750f,0.8500f,0.8500f,0f,null,true),
            MK.P(0,-13.2750f,-3.1750f,0.8500f,0.8500f,0f,null,true),
            MK.P(0,-12.4250f,-2.3250f,0.8500f,0.8500f,0f,null,true),
            MK.P(0,-13.2750f,-2.3250f,0.8500f,0.8500f,0f,null,true),
            MK.P(0,-20.6000f,0.3750f,5.2000f,0.8500f,0f,null,true),
            MK.P(0,-19.3000f,1.6500f,1.2000f,1.7000f,0f,null,true),
            MK.P(0,-28.0000f,0.8000f,4.0000f,8.8000f,0f,null,true),
            MK.P(0,-29.5750f,6.4000f,0.8500f,2.4000f,0f,null,true),
            MK.P(0,-28.7250f,5.6500f,0.8500f,0.9000f,0f,null,true),
            MK.P(0,-28.7250f,6.5500f,0.8500f,0.9000f,0f,null,true),
            MK.P(0,-28.7250f,7.4500f,0.8500f,0.9000f,0f,null,true),
            MK.P(0,-27.8750f,5.6500f,0.8500f,0.9000f,0f,null,true),
            MK.P(0,-27.8750f,6.5500f,0.8500f,0.9000f,0f,null,true),
            MK.P(0,10.8619f,-7.8679f,2.7602f,1.0000f,25.0796f,null,true),
            MK.P(0,10.7772f,-7.6867f,2.0000f,0.6000f,25.0796f,null,true),
            MK.P(0,9.9000f,-12.4250f,4.2000f,8.8500f,0f,null,true),
            MK.P(0,4.5000f,-8.4250f,1.0000f,0.8500f,0f,null,true),
            MK.P(0,3.5000f,-8.4250f,1.0000f,0.8500f,0f,null,true),
            MK.P(0,2.5000f,-8.4250f,1.0000f,0.8500f,0f,null,true),
            MK.P(0,21.0000f,-10.2250f,18.0000f,13.2500f,0f,null,true),
            MK.P(0,12.4250f,-3.1750f,0.8500f,0.8500f,0f,null,true),
            MK.P(0,13.2750f,-3.1750f,0.8500f,0.8500f,0f,null,true),
            MK.P(0,12.4250f,-2.3250f,0.8500f,0.8500f,0f,null,true),
            MK.P(0,13.2750f,-2.3250f,0.8500f,0.8500f,0f,null,true),
            MK.P(0,20.6000f,0.3750f,5.2000f,0.8500f,0f,null,true),
            MK.P(0,19.3000f,1.6500f,1.2000f,1.7000f,0f,null,true),
            MK.P(0,28.0000f,0.8000f,4.0000f,8.8000f,0f,null,true),
            MK.P(0,29.5750f,6.4000f,0.8500f,2.4000f,0f,null,true),
            MK.P(0,28.7250f,5.6500f,0.8500f,0.9000f,0f,null,true),
            MK.P(0,28.7250f,6.5500f,0.8500f,0.9000f,0f,null,true),
            MK.P(0,28.7250f,7.4500f,0.8500f,0.9000f,0f,null,true),
            MK.P(0,27.8750f,5.6500f,0.8500f,0.9000f,0f,null,true),
            MK.P(0,27.8750f,6.5500f,0.8500f,0.9000f,0f,null,true),
        };
        M.Ropes = new MapKitRope[0];
        M.Spawns = new[] {
            MK.S(0,0,-22.4f,1.9f),
            MK.S(1,1,22.4f,1.9f),
            MK.S(2,0,-6.4f,-11.3f),
            MK.S(3,1,6.4f,-11.3f),
        };
        M.Breaks = new[] {
            MK.Brk(4,110f,-1f,"brk0",true,1852466431u),
            MK.Brk(5,110f,-1f,"brk0",true,1852466431u),
            MK.Brk(6,110f,-1f,"brk0",true,1852466431u),
            MK.Brk(9,110f,-1f,"brk1",true,2054057215u),
            MK.Brk(10,110f,-1f,"brk1",true,2054057215u),
            MK.Brk(11,110f,-1f,"brk1",true,2054057215u),
            MK.Brk(12,110f,-1f,"brk1",true,2054057215u),
            MK.Brk(17,110f,-1f,"brk2",true,2305649407u),
            MK.Brk(18,110f,-1f,"brk2",true,2305649407u),
            MK.Brk(19,110f,-1f,"brk2",true,2305649407u),
            MK.Brk(20,110f,-1f,"brk2",true,2305649407u),
            MK.Brk(21,110f,-1f,"brk2",true,2305649407u),
            MK.Brk(25,110f,-1f,"brk0",true,1852466431u),
            MK.Brk(26,110f,-1f,"brk0",true,1852466431u),
            MK.Brk(27,110f,-1f,"brk0",true,1852466431u),
            MK.Brk(29,110f,-1f,"brk1",true,2054057215u),
            MK.Brk(30,110f,-1f,"brk1",true,2054057215u),
            MK.Brk(31,110f,-1f,"brk1",true,2054057215u),
            MK.Brk(32,110f,-1f,"brk1",true,2054057215u),
            MK.Brk(37,110f,-1f,"brk2",true,2305649407u),
            MK.Brk(38,110f,-1f,"brk2",true,2305649407u),
            MK.Brk(39,110f,-1f,"brk2",true,2305649407u),
            MK.Brk(40,110f,-1f,"brk2",true,2305649407u),
            MK.Brk(41,110f,-1f,"brk2",true,2305649407u)
        };
        M.Pads = new[] {
            MK.Pad(1,359.6710f,8.0150f,"pad0",0.5f,338.1540f,122.5360f,0.2800f),
            MK.Pad(23,359.6710f,8.0150f,"pad1",0.5f,-338.1540f,122.5360f,0.2800f)
        };
        M.Layers = new[] {
            MK.L(0,null,0,0,480,269.9259f,0,0,705900543u,-1,0,0,0,0),
            MK.L(1,"bg",0,0,66,39.7407f,0,0,uint.MaxValue,-1,0,0,0,0),
            MK.L(1,"arrow",0,3f,2.4f,5.4f,0,100,uint.MaxValue,-1,2,0.25f,6f,0),
            MK.L(3,"paint",0,-4.475f,60.6f,25.35f,0,0,uint.MaxValue,-1,0,0,0,0),
            MK.L(4,"skin0",0,-10.2f,4,4.4f,0,0,uint.MaxValue,7,0,0,0,0),
        };
        return M; }
}
}
