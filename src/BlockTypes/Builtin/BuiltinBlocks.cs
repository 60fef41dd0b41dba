/*
 * Holds a ushort index for each built-in block or item type, resolved by name at run time rather
 * than fixed at compile time. ResolveIndices assigns each field by passing a lowercase key to
 * ToIndex. ToIndex asks ItemTypes.IndexLookup for that key, and if the key is absent it logs a
 * warning and returns ushort.MaxValue. Until ResolveIndices runs, every field keeps the ushort
 * default of 0. Code that reads these fields must therefore run after ResolveIndices, and
 * ResolveIndices must run after the names are registered in the lookup.
 */
namespace BlockTypes.Builtin
{
    /// <summary>
    /// Static and mutable: any caller can reassign a field, and a second ResolveIndices call
    /// overwrites the fields with fresh lookups, so the values stay valid only while the lookup's
    /// numbering does.
    /// </summary>
    public static class BuiltinBlocks
    {
        /// <summary>
        /// Like the other fields, this holds an index from the item type lookup, or ushort.MaxValue
        /// if its key was missing when ResolveIndices ran; check for that value before treating it
        /// as a real type.
        /// </summary>
        public static ushort Adobe;

        /// <summary>
        /// Resolved from "air" like any other entry and not fixed here. Don't assume a particular
        /// value, and note that 0 is also what this field holds before resolution.
        /// </summary>
        public static ushort Air;

        public static ushort Alkanet;

        /// <summary>
        /// The Stage1 and Stage2 fields of Alkanet, Flax, Hollyhock and Wolfsbane use the base key
        /// plus the stage number, such as "alkanetstage1", and each stage is its own lookup.
        /// </summary>
        public static ushort AlkanetStage1;

        public static ushort AlkanetStage2;

        public static ushort Banner;

        public static ushort BannerTool;

        /// <summary>
        /// Bed and BedEnd each have four directional companions. The XN, XP, ZN and ZP suffixes
        /// become x-, x+, z- and z+ in the key, so BedXN resolves from "bedx-" and BedEndZP from
        /// "bedendz+".
        /// </summary>
        public static ushort Bed;

        public static ushort BedEnd;

        public static ushort BedEndXN;

        public static ushort BedEndXP;

        public static ushort BedEndZN;

        public static ushort BedEndZP;

        public static ushort BedXN;

        public static ushort BedXP;

        public static ushort BedZN;

        public static ushort BedZP;

        /// <summary>
        /// Berry and BerryBush are separate keys with separate indices.
        /// </summary>
        public static ushort Berry;

        public static ushort BerryBush;

        /// <summary>
        /// BlackPlanks and RedPlanks put the colour first in both field name and key, so they are
        /// distinct from the Planks-prefixed colours. RedPlanks resolves from "redplanks" and
        /// PlanksRed from "planksred", and each has its own index.
        /// </summary>
        public static ushort BlackPlanks;

        /// <summary>
        /// Bloomery has one undirected base plus eight directional fields, four unlit and four lit.
        /// Like FineryForge and unlike Furnace and Oven, it has no undirected lit field, so a lit
        /// bloomery is only reachable through a direction.
        /// </summary>
        public static ushort Bloomery;

        /// <summary>
        /// Lit variants insert "lit" before the direction in the key, for example "bloomerylitx-",
        /// keeping the same word order as the field name.
        /// </summary>
        public static ushort BloomeryLitXN;

        public static ushort BloomeryLitXP;

        public static ushort BloomeryLitZN;

        public static ushort BloomeryLitZP;

        public static ushort BloomeryXN;

        public static ushort BloomeryXP;

        public static ushort BloomeryZN;

        public static ushort BloomeryZP;

        public static ushort Bow;

        public static ushort BowString;

        public static ushort Bread;

        public static ushort Bricks;

        /// <summary>
        /// Colour variants of bricks, carpets, cobblestone, lanterns, planks and stone bricks
        /// append the colour to the base key, for example "bricksblack" or "lanternorange".
        /// </summary>
        public static ushort BricksBlack;

        public static ushort BricksDarkRed;

        public static ushort BricksDarkYellow;

        public static ushort BricksRed;

        public static ushort BronzeAnvil;

        public static ushort BronzeArrow;

        public static ushort BronzeAxe;

        public static ushort BronzeCoin;

        public static ushort BronzeIngot;

        public static ushort BronzePickaxe;

        public static ushort BronzePlate;

        public static ushort CarpetBlue;

        public static ushort CarpetRed;

        public static ushort CarpetWhite;

        public static ushort CarpetYellow;

        public static ushort Charcoal;

        public static ushort CherryBlossom;

        public static ushort CherrySapling;

        public static ushort Clay;

        public static ushort Clothing;

        public static ushort Coalore;

        public static ushort CoatedPlanks;

        public static ushort CobbleStoneBlack;

        public static ushort CobbleStoneBlue;

        public static ushort CobbleStoneBrown;

        public static ushort CobbleStoneGrey;

        public static ushort CobbleStoneRed;

        public static ushort Cokes;

        public static ushort CommandTool;

        public static ushort ConstructionTool;

        public static ushort Copper;

        public static ushort CopperNails;

        public static ushort CopperParts;

        public static ushort CopperTools;

        public static ushort Crate;

        public static ushort Crossbow;

        public static ushort CrossbowBolt;

        public static ushort Crystal;

        public static ushort DarkStone;

        public static ushort Dirt;

        public static ushort DyerTable;

        /// <summary>
        /// The four Error fields are looked up like any other type. ErrorMissing is the one whose
        /// key reverses the words ("missingerror"), so its key cannot be built from the field name
        /// the way the other three can.
        /// </summary>
        public static ushort ErrorIdle;

        public static ushort ErrorMissing;

        public static ushort ErrorNoFuel;

        public static ushort ErrorNoPath;

        /// <summary>
        /// Same layout as Bloomery: one undirected base plus four unlit and four lit directional
        /// fields, with keys such as "fineryforgelitz+".
        /// </summary>
        public static ushort FineryForge;

        public static ushort FineryForgeLitXN;

        public static ushort FineryForgeLitXP;

        public static ushort FineryForgeLitZN;

        public static ushort FineryForgeLitZP;

        public static ushort FineryForgeXN;

        public static ushort FineryForgeXP;

        public static ushort FineryForgeZN;

        public static ushort FineryForgeZP;

        public static ushort Firewood;

        public static ushort Flax;

        public static ushort FlaxStage1;

        public static ushort FlaxStage2;

        public static ushort Flour;

        /// <summary>
        /// Furnace and Oven each have ten fields: an unlit and a lit base, each with four
        /// directional forms.
        /// </summary>
        public static ushort Furnace;

        /// <summary>
        /// Unlike the Bloomery and FineryForge lit forms, this lit state has its own undirected
        /// key, "furnacelit".
        /// </summary>
        public static ushort FurnaceLit;

        public static ushort FurnaceLitXN;

        public static ushort FurnaceLitXP;

        public static ushort FurnaceLitZN;

        public static ushort FurnaceLitZP;

        public static ushort FurnaceXN;

        public static ushort FurnaceXP;

        public static ushort FurnaceZN;

        public static ushort FurnaceZP;

        public static ushort GalenaLead;

        public static ushort GalenaSilver;

        public static ushort GoldCoin;

        public static ushort GoldIngot;

        public static ushort GoldOre;

        /// <summary>
        /// The plain "grass" key and the five suffixed grass keys are independent lookups, so one
        /// of them can be missing while the others resolve.
        /// </summary>
        public static ushort Grass;

        public static ushort GrassRainForest;

        public static ushort GrassSavanna;

        public static ushort GrassTaiga;

        public static ushort GrassTemperate;

        public static ushort GrassTundra;

        public static ushort Grindstone;

        /// <summary>
        /// Guard field names put Job before Day or Night, but the keys put day or night before job.
        /// GuardBowJobDay resolves from "guardbowdayjob" and GuardSlingerJobNightZP from
        /// "guardslingernightjobz+". A new guard field must use the key order, not the field order.
        /// </summary>
        public static ushort GuardBowJobDay;

        public static ushort GuardBowJobDayXN;

        public static ushort GuardBowJobDayXP;

        public static ushort GuardBowJobDayZN;

        public static ushort GuardBowJobDayZP;

        public static ushort GuardBowJobNight;

        public static ushort GuardBowJobNightXN;

        public static ushort GuardBowJobNightXP;

        public static ushort GuardBowJobNightZN;

        public static ushort GuardBowJobNightZP;

        /// <summary>
        /// Bow, Crossbow, Matchlock and Slinger guards each have a day base and a night base, each
        /// with four directions. That gives ten fields per weapon and forty guard fields in all.
        /// </summary>
        public static ushort GuardCrossbowJobDay;

        public static ushort GuardCrossbowJobDayXN;

        public static ushort GuardCrossbowJobDayXP;

        public static ushort GuardCrossbowJobDayZN;

        public static ushort GuardCrossbowJobDayZP;

        public static ushort GuardCrossbowJobNight;

        public static ushort GuardCrossbowJobNightXN;

        public static ushort GuardCrossbowJobNightXP;

        public static ushort GuardCrossbowJobNightZN;

        public static ushort GuardCrossbowJobNightZP;

        public static ushort GuardMatchlockJobDay;

        public static ushort GuardMatchlockJobDayXN;

        public static ushort GuardMatchlockJobDayXP;

        public static ushort GuardMatchlockJobDayZN;

        public static ushort GuardMatchlockJobDayZP;

        public static ushort GuardMatchlockJobNight;

        public static ushort GuardMatchlockJobNightXN;

        public static ushort GuardMatchlockJobNightXP;

        public static ushort GuardMatchlockJobNightZN;

        public static ushort GuardMatchlockJobNightZP;

        public static ushort GuardSlingerJobDay;

        public static ushort GuardSlingerJobDayXN;

        public static ushort GuardSlingerJobDayXP;

        public static ushort GuardSlingerJobDayZN;

        public static ushort GuardSlingerJobDayZP;

        public static ushort GuardSlingerJobNight;

        public static ushort GuardSlingerJobNightXN;

        public static ushort GuardSlingerJobNightXP;

        public static ushort GuardSlingerJobNightZN;

        public static ushort GuardSlingerJobNightZP;

        public static ushort Gunpowder;

        public static ushort GunpowderPouch;

        public static ushort GunsmithShop;

        public static ushort Gypsum;

        public static ushort Hollyhock;

        public static ushort HollyhockStage1;

        public static ushort HollyhockStage2;

        /// <summary>
        /// Each Infinite entry is a plain lookup of "infinite" plus a material name. Nothing here
        /// links it to the matching Clay, Coalore, Copper or other field.
        /// </summary>
        public static ushort InfiniteClay;

        public static ushort InfiniteCoal;

        public static ushort InfiniteCopper;

        public static ushort InfiniteGalena;

        public static ushort InfiniteGold;

        public static ushort InfiniteGypsum;

        public static ushort InfiniteIron;

        public static ushort InfiniteSalpeter;

        public static ushort InfiniteStone;

        public static ushort InfiniteTin;

        public static ushort IronBlock;

        public static ushort IronIngot;

        public static ushort IronOre;

        public static ushort IronRivet;

        public static ushort IronSword;

        public static ushort IronWrought;

        /// <summary>
        /// Kiln has the four directional forms but no lit forms.
        /// </summary>
        public static ushort Kiln;

        public static ushort KilnXN;

        public static ushort KilnXP;

        public static ushort KilnZN;

        public static ushort KilnZP;

        public static ushort LanternBlue;

        public static ushort LanternCyan;

        public static ushort LanternGreen;

        public static ushort LanternOrange;

        public static ushort LanternPink;

        public static ushort LanternRed;

        public static ushort LanternWhite;

        public static ushort LanternYellow;

        public static ushort Lead;

        public static ushort LeadBullet;

        /// <summary>
        /// Leaves and Log each come as a plain key plus Taiga and Temperate variants, all resolved
        /// independently.
        /// </summary>
        public static ushort Leaves;

        public static ushort LeavesTaiga;

        public static ushort LeavesTemperate;

        public static ushort Linen;

        public static ushort LinenBag;

        public static ushort LinenPouch;

        public static ushort LinseedOil;

        public static ushort Log;

        public static ushort LogTaiga;

        public static ushort LogTemperate;

        public static ushort LumberArea;

        public static ushort MatchlockGun;

        /// <summary>
        /// MinerJob follows the directional pattern with keys such as "minerjobx-" and, unlike the
        /// guard jobs, keeps the field's word order in the key.
        /// </summary>
        public static ushort MinerJob;

        public static ushort MinerJobXN;

        public static ushort MinerJobXP;

        public static ushort MinerJobZN;

        public static ushort MinerJobZP;

        public static ushort Mint;

        public static ushort Oven;

        public static ushort OvenLit;

        public static ushort OvenLitXN;

        public static ushort OvenLitXP;

        public static ushort OvenLitZN;

        public static ushort OvenLitZP;

        public static ushort OvenXN;

        public static ushort OvenXP;

        public static ushort OvenZN;

        public static ushort OvenZP;

        /// <summary>
        /// The plain "planks" key is separate from the seven colour-suffixed Planks keys that
        /// follow it.
        /// </summary>
        public static ushort Planks;

        public static ushort PlanksBlue;

        public static ushort PlanksCyan;

        public static ushort PlanksGreen;

        public static ushort PlanksGrey;

        public static ushort PlanksPink;

        public static ushort PlanksRed;

        public static ushort PlanksYellow;

        public static ushort PlasterBlock;

        public static ushort RedPlanks;

        public static ushort Salpeter;

        public static ushort Sand;

        /// <summary>
        /// Resolved from the key "sappling", which is spelled differently from the field name. The
        /// string passed to ToIndex is what must match the registered name, so renaming this field
        /// changes nothing about the lookup.
        /// </summary>
        public static ushort Sapling;

        public static ushort SaveTool;

        /// <summary>
        /// The five ScienceBag fields each append a word to "sciencebag" in the key, for example
        /// "sciencebagbasic".
        /// </summary>
        public static ushort ScienceBagAdvanced;

        public static ushort ScienceBagBasic;

        public static ushort ScienceBagColony;

        public static ushort ScienceBagLife;

        public static ushort ScienceBagMilitary;

        public static ushort ScienceLab;

        public static ushort Shop;

        public static ushort SilverIngot;

        public static ushort Sling;

        public static ushort SlingBullet;

        public static ushort Snow;

        public static ushort SplittingStump;

        public static ushort SteelIngot;

        public static ushort SteelParts;

        public static ushort StoneBlock;

        public static ushort StoneBricks;

        public static ushort StoneBricksBlack;

        public static ushort StoneBricksBrown;

        public static ushort StoneBricksWhite;

        public static ushort StoneMasonWorkbench;

        public static ushort Straw;

        public static ushort TailorShop;

        public static ushort TechnologistTable;

        public static ushort Tin;

        /// <summary>
        /// Torch has five directional fields: the four horizontal ones plus TorchYP, resolved from
        /// "torchy+". No Y-minus field exists here.
        /// </summary>
        public static ushort Torch;

        public static ushort TorchXN;

        public static ushort TorchXP;

        public static ushort TorchYP;

        public static ushort TorchZN;

        public static ushort TorchZP;

        public static ushort Water;

        /// <summary>
        /// The Wheat growth fields use "wheat" plus "stage" and a number, like the other staged
        /// crops, but wheat has three numbered stages.
        /// </summary>
        public static ushort Wheat;

        public static ushort WheatStage1;

        public static ushort WheatStage2;

        public static ushort WheatStage3;

        /// <summary>
        /// WheatStage, with no number, is a separate key "wheatstage", distinct from WheatStage1 to
        /// WheatStage3. It is declared last here but resolved before them, which has no effect
        /// because each lookup is independent.
        /// </summary>
        public static ushort WheatStage;

        public static ushort Wolfsbane;

        public static ushort WolfsbaneStage1;

        public static ushort WolfsbaneStage2;

        public static ushort WorkBench;

        /// <summary>
        /// Assigns each field from its key in turn. A missing key only logs a warning and stores
        /// ushort.MaxValue, so it does not stop the remaining assignments, and one run can log
        /// several warnings. Calling this again refreshes the fields from whatever the lookup holds
        /// at that moment.
        /// </summary>
        public static void ResolveIndices()
        {
            Adobe = ToIndex("adobe");
            Air = ToIndex("air");
            Alkanet = ToIndex("alkanet");
            AlkanetStage1 = ToIndex("alkanetstage1");
            AlkanetStage2 = ToIndex("alkanetstage2");
            Banner = ToIndex("banner");
            BannerTool = ToIndex("bannertool");
            Bed = ToIndex("bed");
            BedEnd = ToIndex("bedend");
            // Directional keys contain a literal minus or plus sign, which the field names cannot,
            // so the XN/XP/ZN/ZP suffix is spelled differently in the key.
            BedEndXN = ToIndex("bedendx-");
            BedEndXP = ToIndex("bedendx+");
            BedEndZN = ToIndex("bedendz-");
            BedEndZP = ToIndex("bedendz+");
            BedXN = ToIndex("bedx-");
            BedXP = ToIndex("bedx+");
            BedZN = ToIndex("bedz-");
            BedZP = ToIndex("bedz+");
            Berry = ToIndex("berry");
            BerryBush = ToIndex("berrybush");
            BlackPlanks = ToIndex("blackplanks");
            Bloomery = ToIndex("bloomery");
            BloomeryLitXN = ToIndex("bloomerylitx-");
            BloomeryLitXP = ToIndex("bloomerylitx+");
            BloomeryLitZN = ToIndex("bloomerylitz-");
            BloomeryLitZP = ToIndex("bloomerylitz+");
            BloomeryXN = ToIndex("bloomeryx-");
            BloomeryXP = ToIndex("bloomeryx+");
            BloomeryZN = ToIndex("bloomeryz-");
            BloomeryZP = ToIndex("bloomeryz+");
            Bow = ToIndex("bow");
            BowString = ToIndex("bowstring");
            Bread = ToIndex("bread");
            Bricks = ToIndex("bricks");
            BricksBlack = ToIndex("bricksblack");
            BricksDarkRed = ToIndex("bricksdarkred");
            BricksDarkYellow = ToIndex("bricksdarkyellow");
            BricksRed = ToIndex("bricksred");
            BronzeAnvil = ToIndex("bronzeanvil");
            BronzeArrow = ToIndex("bronzearrow");
            BronzeAxe = ToIndex("bronzeaxe");
            BronzeCoin = ToIndex("bronzecoin");
            BronzeIngot = ToIndex("bronzeingot");
            BronzePickaxe = ToIndex("bronzepickaxe");
            BronzePlate = ToIndex("bronzeplate");
            CarpetBlue = ToIndex("carpetblue");
            CarpetRed = ToIndex("carpetred");
            CarpetWhite = ToIndex("carpetwhite");
            CarpetYellow = ToIndex("carpetyellow");
            Charcoal = ToIndex("charcoal");
            CherryBlossom = ToIndex("cherryblossom");
            CherrySapling = ToIndex("cherrysapling");
            Clay = ToIndex("clay");
            Clothing = ToIndex("clothing");
            Coalore = ToIndex("coalore");
            CoatedPlanks = ToIndex("coatedplanks");
            CobbleStoneBlack = ToIndex("cobblestoneblack");
            CobbleStoneBlue = ToIndex("cobblestoneblue");
            CobbleStoneBrown = ToIndex("cobblestonebrown");
            CobbleStoneGrey = ToIndex("cobblestonegrey");
            CobbleStoneRed = ToIndex("cobblestonered");
            Cokes = ToIndex("cokes");
            CommandTool = ToIndex("commandtool");
            ConstructionTool = ToIndex("constructiontool");
            Copper = ToIndex("copper");
            CopperNails = ToIndex("coppernails");
            CopperParts = ToIndex("copperparts");
            CopperTools = ToIndex("coppertools");
            Crate = ToIndex("crate");
            Crossbow = ToIndex("crossbow");
            CrossbowBolt = ToIndex("crossbowbolt");
            Crystal = ToIndex("crystal");
            DarkStone = ToIndex("darkstone");
            Dirt = ToIndex("dirt");
            DyerTable = ToIndex("dyertable");
            ErrorIdle = ToIndex("erroridle");
            ErrorMissing = ToIndex("missingerror");
            ErrorNoFuel = ToIndex("errornofuel");
            ErrorNoPath = ToIndex("errornopath");
            FineryForge = ToIndex("fineryforge");
            FineryForgeLitXN = ToIndex("fineryforgelitx-");
            FineryForgeLitXP = ToIndex("fineryforgelitx+");
            FineryForgeLitZN = ToIndex("fineryforgelitz-");
            FineryForgeLitZP = ToIndex("fineryforgelitz+");
            FineryForgeXN = ToIndex("fineryforgex-");
            FineryForgeXP = ToIndex("fineryforgex+");
            FineryForgeZN = ToIndex("fineryforgez-");
            FineryForgeZP = ToIndex("fineryforgez+");
            Firewood = ToIndex("firewood");
            Flax = ToIndex("flax");
            FlaxStage1 = ToIndex("flaxstage1");
            FlaxStage2 = ToIndex("flaxstage2");
            Flour = ToIndex("flour");
            Furnace = ToIndex("furnace");
            FurnaceLit = ToIndex("furnacelit");
            FurnaceLitXN = ToIndex("furnacelitx-");
            FurnaceLitXP = ToIndex("furnacelitx+");
            FurnaceLitZN = ToIndex("furnacelitz-");
            FurnaceLitZP = ToIndex("furnacelitz+");
            FurnaceXN = ToIndex("furnacex-");
            FurnaceXP = ToIndex("furnacex+");
            FurnaceZN = ToIndex("furnacez-");
            FurnaceZP = ToIndex("furnacez+");
            GalenaLead = ToIndex("galenalead");
            GalenaSilver = ToIndex("galenasilver");
            GoldCoin = ToIndex("goldcoin");
            GoldIngot = ToIndex("goldingot");
            GoldOre = ToIndex("goldore");
            Grass = ToIndex("grass");
            GrassRainForest = ToIndex("grassrainforest");
            GrassSavanna = ToIndex("grasssavanna");
            GrassTaiga = ToIndex("grasstaiga");
            GrassTemperate = ToIndex("grasstemperate");
            GrassTundra = ToIndex("grasstundra");
            Grindstone = ToIndex("grindstone");
            GuardBowJobDay = ToIndex("guardbowdayjob");
            GuardBowJobDayXN = ToIndex("guardbowdayjobx-");
            GuardBowJobDayXP = ToIndex("guardbowdayjobx+");
            GuardBowJobDayZN = ToIndex("guardbowdayjobz-");
            GuardBowJobDayZP = ToIndex("guardbowdayjobz+");
            GuardBowJobNight = ToIndex("guardbownightjob");
            GuardBowJobNightXN = ToIndex("guardbownightjobx-");
            GuardBowJobNightXP = ToIndex("guardbownightjobx+");
            GuardBowJobNightZN = ToIndex("guardbownightjobz-");
            GuardBowJobNightZP = ToIndex("guardbownightjobz+");
            GuardCrossbowJobDay = ToIndex("guardcrossbowdayjob");
            GuardCrossbowJobDayXN = ToIndex("guardcrossbowdayjobx-");
            GuardCrossbowJobDayXP = ToIndex("guardcrossbowdayjobx+");
            GuardCrossbowJobDayZN = ToIndex("guardcrossbowdayjobz-");
            GuardCrossbowJobDayZP = ToIndex("guardcrossbowdayjobz+");
            GuardCrossbowJobNight = ToIndex("guardcrossbownightjob");
            GuardCrossbowJobNightXN = ToIndex("guardcrossbownightjobx-");
            GuardCrossbowJobNightXP = ToIndex("guardcrossbownightjobx+");
            GuardCrossbowJobNightZN = ToIndex("guardcrossbownightjobz-");
            GuardCrossbowJobNightZP = ToIndex("guardcrossbownightjobz+");
            GuardMatchlockJobDay = ToIndex("guardmatchlockdayjob");
            GuardMatchlockJobDayXN = ToIndex("guardmatchlockdayjobx-");
            GuardMatchlockJobDayXP = ToIndex("guardmatchlockdayjobx+");
            GuardMatchlockJobDayZN = ToIndex("guardmatchlockdayjobz-");
            GuardMatchlockJobDayZP = ToIndex("guardmatchlockdayjobz+");
            GuardMatchlockJobNight = ToIndex("guardmatchlocknightjob");
            GuardMatchlockJobNightXN = ToIndex("guardmatchlocknightjobx-");
            GuardMatchlockJobNightXP = ToIndex("guardmatchlocknightjobx+");
            GuardMatchlockJobNightZN = ToIndex("guardmatchlocknightjobz-");
            GuardMatchlockJobNightZP = ToIndex("guardmatchlocknightjobz+");
            GuardSlingerJobDay = ToIndex("guardslingerdayjob");
            GuardSlingerJobDayXN = ToIndex("guardslingerdayjobx-");
            GuardSlingerJobDayXP = ToIndex("guardslingerdayjobx+");
            GuardSlingerJobDayZN = ToIndex("guardslingerdayjobz-");
            GuardSlingerJobDayZP = ToIndex("guardslingerdayjobz+");
            GuardSlingerJobNight = ToIndex("guardslingernightjob");
            GuardSlingerJobNightXN = ToIndex("guardslingernightjobx-");
            GuardSlingerJobNightXP = ToIndex("guardslingernightjobx+");
            GuardSlingerJobNightZN = ToIndex("guardslingernightjobz-");
            GuardSlingerJobNightZP = ToIndex("guardslingernightjobz+");
            Gunpowder = ToIndex("gunpowder");
            GunpowderPouch = ToIndex("gunpowderpouch");
            GunsmithShop = ToIndex("gunsmithshop");
            Gypsum = ToIndex("gypsum");
            Hollyhock = ToIndex("hollyhock");
            HollyhockStage1 = ToIndex("hollyhockstage1");
            HollyhockStage2 = ToIndex("hollyhockstage2");
            InfiniteClay = ToIndex("infiniteclay");
            InfiniteCoal = ToIndex("infinitecoal");
            InfiniteCopper = ToIndex("infinitecopper");
            InfiniteGalena = ToIndex("infinitegalena");
            InfiniteGold = ToIndex("infinitegold");
            InfiniteGypsum = ToIndex("infinitegypsum");
            InfiniteIron = ToIndex("infiniteiron");
            InfiniteSalpeter = ToIndex("infinitesalpeter");
            InfiniteStone = ToIndex("infinitestone");
            InfiniteTin = ToIndex("infinitetin");
            IronBlock = ToIndex("ironblock");
            IronIngot = ToIndex("ironingot");
            IronOre = ToIndex("ironore");
            IronRivet = ToIndex("ironrivet");
            IronSword = ToIndex("ironsword");
            IronWrought = ToIndex("ironwrought");
            Kiln = ToIndex("kiln");
            KilnXN = ToIndex("kilnx-");
            KilnXP = ToIndex("kilnx+");
            KilnZN = ToIndex("kilnz-");
            KilnZP = ToIndex("kilnz+");
            LanternBlue = ToIndex("lanternblue");
            LanternCyan = ToIndex("lanterncyan");
            LanternGreen = ToIndex("lanterngreen");
            LanternOrange = ToIndex("lanternorange");
            LanternPink = ToIndex("lanternpink");
            LanternRed = ToIndex("lanternred");
            LanternWhite = ToIndex("lanternwhite");
            LanternYellow = ToIndex("lanternyellow");
            Lead = ToIndex("lead");
            LeadBullet = ToIndex("leadbullet");
            Leaves = ToIndex("leaves");
            LeavesTaiga = ToIndex("leavestaiga");
            LeavesTemperate = ToIndex("leavestemperate");
            Linen = ToIndex("linen");
            LinenBag = ToIndex("linenbag");
            LinenPouch = ToIndex("linenpouch");
            LinseedOil = ToIndex("linseedoil");
            Log = ToIndex("log");
            LogTaiga = ToIndex("logtaiga");
            LogTemperate = ToIndex("logtemperate");
            LumberArea = ToIndex("lumberarea");
            MatchlockGun = ToIndex("matchlockgun");
            MinerJob = ToIndex("minerjob");
            MinerJobXN = ToIndex("minerjobx-");
            MinerJobXP = ToIndex("minerjobx+");
            MinerJobZN = ToIndex("minerjobz-");
            MinerJobZP = ToIndex("minerjobz+");
            Mint = ToIndex("mint");
            Oven = ToIndex("oven");
            OvenLit = ToIndex("ovenlit");
            OvenLitXN = ToIndex("ovenlitx-");
            OvenLitXP = ToIndex("ovenlitx+");
            OvenLitZN = ToIndex("ovenlitz-");
            OvenLitZP = ToIndex("ovenlitz+");
            OvenXN = ToIndex("ovenx-");
            OvenXP = ToIndex("ovenx+");
            OvenZN = ToIndex("ovenz-");
            OvenZP = ToIndex("ovenz+");
            Planks = ToIndex("planks");
            PlanksBlue = ToIndex("planksblue");
            PlanksCyan = ToIndex("plankscyan");
            PlanksGreen = ToIndex("planksgreen");
            PlanksGrey = ToIndex("planksgrey");
            PlanksPink = ToIndex("plankspink");
            PlanksRed = ToIndex("planksred");
            PlanksYellow = ToIndex("planksyellow");
            PlasterBlock = ToIndex("plasterblock");
            RedPlanks = ToIndex("redplanks");
            Salpeter = ToIndex("salpeter");
            Sand = ToIndex("sand");
            Sapling = ToIndex("sappling");
            SaveTool = ToIndex("savetool");
            ScienceBagAdvanced = ToIndex("sciencebagadvanced");
            ScienceBagBasic = ToIndex("sciencebagbasic");
            ScienceBagColony = ToIndex("sciencebagcolony");
            ScienceBagLife = ToIndex("sciencebaglife");
            ScienceBagMilitary = ToIndex("sciencebagmilitary");
            ScienceLab = ToIndex("sciencelab");
            Shop = ToIndex("shop");
            SilverIngot = ToIndex("silveringot");
            Sling = ToIndex("sling");
            SlingBullet = ToIndex("slingbullet");
            Snow = ToIndex("snow");
            SplittingStump = ToIndex("splittingstump");
            SteelIngot = ToIndex("steelingot");
            SteelParts = ToIndex("steelparts");
            StoneBlock = ToIndex("stoneblock");
            StoneBricks = ToIndex("stonebricks");
            StoneBricksBlack = ToIndex("stonebricksblack");
            StoneBricksBrown = ToIndex("stonebricksbrown");
            StoneBricksWhite = ToIndex("stonebrickswhite");
            StoneMasonWorkbench = ToIndex("stonemasonworkbench");
            Straw = ToIndex("straw");
            TailorShop = ToIndex("tailorshop");
            TechnologistTable = ToIndex("technologisttable");
            Tin = ToIndex("tin");
            Torch = ToIndex("torch");
            TorchXN = ToIndex("torchx-");
            TorchXP = ToIndex("torchx+");
            TorchYP = ToIndex("torchy+");
            TorchZN = ToIndex("torchz-");
            TorchZP = ToIndex("torchz+");
            Water = ToIndex("water");
            Wheat = ToIndex("wheat");
            WheatStage = ToIndex("wheatstage");
            WheatStage1 = ToIndex("wheatstage1");
            WheatStage2 = ToIndex("wheatstage2");
            WheatStage3 = ToIndex("wheatstage3");
            Wolfsbane = ToIndex("wolfsbane");
            WolfsbaneStage1 = ToIndex("wolfsbanestage1");
            WolfsbaneStage2 = ToIndex("wolfsbanestage2");
            WorkBench = ToIndex("workbench");
        }

        /// <summary>
        /// Returns the index the lookup reports for the name. When the name is absent, it logs a
        /// warning naming it and returns ushort.MaxValue instead of throwing. For example, if
        /// "kilnz+" were not registered, KilnZP would become 65535 and one warning naming "kilnz+"
        /// would be logged. Any two missing types end up holding the same value.
        /// </summary>
        private static ushort ToIndex(string name)
        {
            if (ItemTypes.IndexLookup.TryGetIndex(name, out var index))
            {
                return index;
            }

            // A warning only, so startup continues with the fallback value, and a missing name
            // shows up in the log rather than as an exception.
            Welremex.Log.WriteWarning("Could not find builtin type {0}", name);
            // ushort.MaxValue (65535) is what callers see for a name that did not resolve.
            return ushort.MaxValue;
        }
    }
}
