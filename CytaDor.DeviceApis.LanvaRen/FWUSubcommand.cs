using System;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Catalogue of firmware upgrade subcommands, all under Command.FWU. Each instance pairs a
    /// numeric id with its own field name and the packet kinds it accepts. Ids are not contiguous:
    /// 15 to 17, 32 to 39, 43, 44, 46 to 49 and 51 have no entry here, so code must not treat the
    /// id as an index into a dense table. Several entries, such as BC_OTA_FLASH_ERASE_DONE,
    /// BC_OTA_WRITE_BLOCK_PRELOAD and BC_OTA_VERIFY_STATUS, are built with new PacketType[1], a
    /// one-element array holding the default PacketType value rather than an empty list, so their
    /// allowed set is whatever that default member is. The entries are static readonly fields built
    /// during type initialization, so each exists once and can be compared by reference; the name
    /// comes from nameof, so renaming a field also changes the name passed to the base class.
    /// </summary>
    public class FWUSubcommand : Subcommand
    {
        /// <summary>
        /// Device Info Request
        /// </summary>
        public static readonly FWUSubcommand DEVICE_INFO_REQ = new FWUSubcommand(Command.FWU, 0, nameof(DEVICE_INFO_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Device Erase Area Request
        /// </summary>
        public static readonly FWUSubcommand DEVICE_AREA_REQ = new FWUSubcommand(Command.FWU, 1, nameof(DEVICE_AREA_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Erases all data contents of a specific flash sector
        ///  <seealso cref="Erase_Sector_Req"/> for values
        /// </summary>
        public static readonly FWUSubcommand SECTOR_ERASE_REQ = new FWUSubcommand(Command.FWU, 2, nameof(SECTOR_ERASE_REQ), new PacketType[] { PacketType.Write, PacketType.Reply });
        
        /// <summary>
        /// The Non-Blocking Block Write command is used to Write data to the flash
        ///  when writing the firmware image block by block.
        ///  The data received should be of size given in Device Info Req - block size
        ///  This routine will wait till the data is written to the flash or error is received.
        /// </summary>
        public static readonly FWUSubcommand BLOCK_WRITE_REQ = new FWUSubcommand(Command.FWU, 3, nameof(BLOCK_WRITE_REQ), new PacketType[] { PacketType.Write, PacketType.Reply });
        
        /// <summary>
        /// Block CRC Req.The block crc command is used to calculate crc of a specified area on the flash.
        ///  <seealso cref="Block_Crc_Req"/> for more info 
        /// </summary>
        public static readonly FWUSubcommand BLOCK_CRC_REQ = new FWUSubcommand(Command.FWU, 4, nameof(BLOCK_CRC_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Returns the current state of Firmware Upgrade
        /// </summary>
        public static readonly FWUSubcommand MODE_REQ = new FWUSubcommand(Command.FWU, 5, nameof(MODE_REQ), new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
        
        /// <summary>
        /// BC_Stop_Req
        /// </summary>
        public static readonly FWUSubcommand BC_STOP_REQ = new FWUSubcommand(Command.FWU, 6, nameof(BC_STOP_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// Bc_GO_Req. Causes the BC_Command_Handler task to resume.
        /// </summary>
        public static readonly FWUSubcommand BC_GO_REQ = new FWUSubcommand(Command.FWU, 7, nameof(BC_GO_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// BC_Reset_Stop_Req.
        /// </summary>
        public static readonly FWUSubcommand BC_RESET_STOP_REQ = new FWUSubcommand(Command.FWU, 8, nameof(BC_RESET_STOP_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// FWU Mode - Reset BC GO.
        /// 
        /// The command will cause the BC to perform a warm reset, but upon the soft reset
        /// the execution will restart and the 'CTS' line will remain active preventing the pskey processing.
        /// There will be no FWU subcommand sent in response over the Main to Audio UART.
        /// The Audio Interface will notify the GAIA thread that the command has been processed.
        /// This is to aid in the development and testing of Fota upgrades.
        /// 
        /// It was deemed to low priority to try and raise an UnstableConnection event under
        /// these circumstances. Testing showed that it was is several milliseconds before the Audio Module
        /// noticed that the UART transport was in an unstable state.
        /// </summary>
        public static readonly FWUSubcommand BC_RESET_GO_REQ = new FWUSubcommand(Command.FWU, 9, nameof(BC_RESET_GO_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Bc_Stopped_Req
        /// </summary>
        public static readonly FWUSubcommand BC_STOPPED_REQ = new FWUSubcommand(Command.FWU, 10, nameof(BC_STOPPED_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Bc_Read_Block_Req
        /// </summary>
        public static readonly FWUSubcommand BC_READ_BLOCK_REQ = new FWUSubcommand(Command.FWU, 11, nameof(BC_READ_BLOCK_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Bc_Write_Block_Req
        /// </summary>
        public static readonly FWUSubcommand BC_WRITE_BLOCK_REQ = new FWUSubcommand(Command.FWU, 12, nameof(BC_WRITE_BLOCK_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Bc_Read_Block_Verify_Req
        /// </summary>
        public static readonly FWUSubcommand BC_READ_BLOCK_VERIFY_REQ = new FWUSubcommand(Command.FWU, 13, nameof(BC_READ_BLOCK_VERIFY_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Bc_Write_Block_Verify_Req
        /// </summary>
        public static readonly FWUSubcommand BC_WRITE_BLOCK_VERIFY_REQ = new FWUSubcommand(Command.FWU, 14, nameof(BC_WRITE_BLOCK_VERIFY_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Bc_Read_Block_Slow_Req
        /// </summary>
        public static readonly FWUSubcommand BC_READ_BLOCK_SLOW_REQ = new FWUSubcommand(Command.FWU, 18, nameof(BC_READ_BLOCK_SLOW_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// Bc_Write_Block_Slow_Req
        /// </summary>
        public static readonly FWUSubcommand BC_WRITE_BLOCK_SLOW_REQ = new FWUSubcommand(Command.FWU, 19, nameof(BC_WRITE_BLOCK_SLOW_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Bc_Read_Block_Verify_Slow_Req
        /// </summary>
        public static readonly FWUSubcommand BC_READ_BLOCK_VERIFY_SLOW_REQ = new FWUSubcommand(Command.FWU, 20, nameof(BC_READ_BLOCK_VERIFY_SLOW_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// Bc_Write_Block_Verify_Slow_Req
        /// </summary>
        public static readonly FWUSubcommand BC_WRITE_BLOCK_VERIFY_SLOW_REQ = new FWUSubcommand(Command.FWU, 21, nameof(BC_WRITE_BLOCK_VERIFY_SLOW_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// Detach Bus Request
        /// </summary>
        public static readonly FWUSubcommand DETACH_BUS_REQ = new FWUSubcommand(Command.FWU, 22, nameof(DETACH_BUS_REQ), new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// BC OTA Start
        /// </summary>
        public static readonly FWUSubcommand BC_OTA_START = new FWUSubcommand(Command.FWU, 23, nameof(BC_OTA_START), new PacketType[] { PacketType.Write });
        
        /// <summary>
        /// BC_OTA_Flash_Erase_Done
        /// </summary>
        public static readonly FWUSubcommand BC_OTA_FLASH_ERASE_DONE = new FWUSubcommand(Command.FWU, 24, nameof(BC_OTA_FLASH_ERASE_DONE), new PacketType[1]);
        
        /// <summary>
        /// BC OTA Write CRC
        /// </summary>
        public static readonly FWUSubcommand BC_OTA_WRITE_CRC = new FWUSubcommand(Command.FWU, 25, nameof(BC_OTA_WRITE_CRC), new PacketType[] { PacketType.Write });
        
        /// <summary>
        /// BC OTA Write Block
        /// </summary>
        public static readonly FWUSubcommand BC_OTA_WRITE_BLOCK = new FWUSubcommand(Command.FWU, 26, nameof(BC_OTA_WRITE_BLOCK), new PacketType[] { PacketType.Write });
        
        /// <summary>
        /// BC OTA Write Block Preload
        /// </summary>
        public static readonly FWUSubcommand BC_OTA_WRITE_BLOCK_PRELOAD = new FWUSubcommand(Command.FWU, 27, nameof(BC_OTA_WRITE_BLOCK_PRELOAD), new PacketType[1]);
        
        /// <summary>
        /// BC OTA Verify
        /// </summary>
        public static readonly FWUSubcommand BC_OTA_VERIFY_STATUS = new FWUSubcommand(Command.FWU, 28, nameof(BC_OTA_VERIFY_STATUS), new PacketType[1]);

        /// <summary>
        /// BC OTA DFU from SQIF
        /// </summary>
        public static readonly FWUSubcommand BC_OTA_DFU_FROM_SQIF = new FWUSubcommand(Command.FWU, 29, nameof(BC_OTA_DFU_FROM_SQIF), new PacketType[] { PacketType.Event, PacketType.Write });

        /// <summary>
        /// BC OTA Software Version
        /// </summary>
        public static readonly FWUSubcommand BC_OTA_SOFTWARE_VERSION = new FWUSubcommand(Command.FWU, 30, nameof(BC_OTA_SOFTWARE_VERSION), new PacketType[] { PacketType.Write, PacketType.Read, PacketType.Reply});

        /// <summary>
        /// Bc ota dfu download in Progress
        /// </summary>
        public static readonly FWUSubcommand BC_OTA_DFU_DOWNLOAD_IN_PROGRESS = new FWUSubcommand(Command.FWU, 31, nameof(BC_OTA_DFU_DOWNLOAD_IN_PROGRESS), new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// NFC Update Info BT Name CMD
        /// </summary>
        public static readonly FWUSubcommand NFC_UPDATE_INFO_BT_NAME_CMD = new FWUSubcommand(Command.FWU, 40, nameof(NFC_UPDATE_INFO_BT_NAME_CMD), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// NFC Update Info BT Address CMD
        /// </summary>
        public static readonly FWUSubcommand NFC_UPDATE_INFO_BT_ADDRESS_CMD = new FWUSubcommand(Command.FWU, 41, nameof(NFC_UPDATE_INFO_BT_ADDRESS_CMD), new PacketType[] { PacketType.Read, PacketType.Reply });
        
        /// <summary>
        /// NFC Update Tag CMD
        /// </summary>
        public static readonly FWUSubcommand NFC_UPDATE_TAG_CMD = new FWUSubcommand(Command.FWU, 42, nameof(NFC_UPDATE_TAG_CMD), new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// BC OTA Select partition
        /// </summary>
        public static readonly FWUSubcommand BC_OTA_SELECT_PARTITION = new FWUSubcommand(Command.FWU, 45, nameof(BC_OTA_SELECT_PARTITION), new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// Update In Progress
        /// </summary>
        public static readonly FWUSubcommand UPDATE_IN_PROGRESS = new FWUSubcommand(Command.FWU, 50, nameof(UPDATE_IN_PROGRESS), new PacketType[] { PacketType.Read, PacketType.Event, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// Lock Mobile Device FU
        /// </summary>
        public static readonly FWUSubcommand FIRMWARE_UPGRADE_LOCK = new FWUSubcommand(Command.FWU, 52, nameof(FIRMWARE_UPGRADE_LOCK), new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        
        /// <summary>
        /// Check firmware upgrade start conditions
        /// </summary>
        public static readonly FWUSubcommand CHECK_FUOTA_START_CONDITIONS = new FWUSubcommand(Command.FWU, 53, nameof(CHECK_FUOTA_START_CONDITIONS), new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The constructor is private, so the fields above are the only instances and no caller can
        /// add ids at runtime. A new subcommand has to be added here as another static field, with
        /// an id that no other FWU entry uses, because nothing in this class checks for duplicates.
        /// The packet type array is handed to the base class as it is; its order differs between
        /// entries, for example MODE_REQ lists Read, Reply, Write, Event, so any check against it
        /// should test membership and not position or length.
        /// </summary>
        private FWUSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes)
        {
        }
    }
}
