/*
 * Encodes and decodes the client side of a record-based protocol, where each record carries a
 * numeric payload type and a byte payload whose layout that type fixes. Inbound records arrive
 * through the native callback readRecordCallback. It copies the payload into a managed array,
 * switches on the payload type, reads fields in order while checking each against the payload
 * length, and hands the decoded values to the matching ClientReceiver method. Outbound, each send_
 * method fills a fixed-size buffer sized for its largest possible record, writes its fields in a
 * fixed order, and passes the used prefix and its payload type to the shared static delegate
 * write_func. write_func must be assigned before any send_ call. The send methods return the
 * number of bytes handed over, or 0 when a field does not fit or write_func reports failure.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace iw {
public class Client{
    /// <summary>
    /// Shared outbound writer for every send_ method, called with the connection, an options value,
    /// the payload type, the buffer and the number of bytes used; a true result counts as success.
    /// Being static, one assignment serves all connections, and a send_ call made while it is null
    /// throws NullReferenceException.
    /// </summary>
    public static MrsGen.WriteRecordDelegate write_func;

    /// <summary>
    /// Native entry point for each received record; the payload type picks the layout, and fields
    /// are read sequentially with a running offset that starts at 0 in every case.
    /// </summary>
    [AOT.MonoPInvokeCallback (typeof (Mrs.MrsReadRecordCallback))]  //IL2CPPを使う場合
    public static void readRecordCallback (IntPtr _connection, IntPtr _connection_data,
        uint _seqnum, ushort _options, ushort _payload_type, IntPtr __payload, uint _payload_len) {

        // The payload is copied once into a managed array so the MrsGen getters can index it;
        // every bounds check below compares against _payload_len, which is also this array's
        // length.
        byte[] parsed_data = new byte[(int)_payload_len];
        // A null payload pointer skips the copy, leaving the array at its default zero bytes.
        if(__payload!=IntPtr.Zero){
            Marshal.Copy(__payload, parsed_data, 0, (int)_payload_len);
        }

        // Each case decodes one record layout in field order. A truncated record makes the case
        // return without calling ClientReceiver, and bytes after the last field are ignored
        // because the final offset is never compared with the length.
        switch(_payload_type){
        case 2:{
            uint offset = 0;
            ResultCode result_code = ResultCode.RESULTCODE_SUCCESS;
            uint byte_len1;
            // get_ResultCode reports how many bytes it consumed, with 0 meaning it could not
            // decode. It receives the remaining length so it can refuse a short buffer, and the
            // entity id then starts at whatever offset that width leaves.
            if ((byte_len1 = Defs.get_ResultCode(parsed_data, offset, ref result_code, _payload_len - offset)) == 0){ return; }
            offset += byte_len1;
            if (offset + 8 > _payload_len) { return; }
            ulong entity_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            // The receiver is called only after both fields decoded; a short record gives no
            // callback at all, not a partial one.
            ClientReceiver.recv_join_result(_connection, result_code, entity_id);
            break; }
        case 3:{
            uint offset = 0;
            // Layout: 8-byte entity id, 2-byte type, 4-byte length, then that many data bytes, so
            // the data starts at offset 14.
            if (offset + 8 > _payload_len) { return; }
            ulong server_entity_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            if (offset + 2 > _payload_len) { return; }
            ushort type = MrsGen.get_u16(parsed_data, offset);
            offset += 2;
            uint entity_data_len;
            if (offset + 4 > _payload_len) { return; }
            entity_data_len = MrsGen.get_u32(parsed_data, offset);
            offset += 4;
            // Rejecting a length larger than what remains stops a bogus prefix from allocating a
            // huge array. The subtraction cannot wrap because the previous check kept offset at or
            // below _payload_len. Example: a 20-byte payload reaches here with offset 14, so at
            // most 6 data bytes are accepted.
            if (entity_data_len > _payload_len - offset) { return; }
            byte[] entity_data = new byte[entity_data_len];
            for (uint i3 = 0; i3 < entity_data_len; i3++) {
                // After the length check above passed, this per-byte check cannot fail; it keeps
                // each single read bounded on its own.
                if (offset + 1 > _payload_len) { return; }
                entity_data[i3] = MrsGen.get_u8(parsed_data, offset);
                offset += 1;
            }
            // The receiver gets a freshly allocated array built for this record only.
            ClientReceiver.recv_entity_update(_connection, server_entity_id, type, entity_data);
            break; }
        case 4:{
            uint offset = 0;
            if (offset + 8 > _payload_len) { return; }
            ulong server_entity_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            if (offset + 4 > _payload_len) { return; }
            // The three coordinates are signed 32-bit values; with the entity id the record needs
            // 20 bytes.
            int x = MrsGen.get_i32(parsed_data, offset);
            offset += 4;
            if (offset + 4 > _payload_len) { return; }
            int y = MrsGen.get_i32(parsed_data, offset);
            offset += 4;
            if (offset + 4 > _payload_len) { return; }
            int z = MrsGen.get_i32(parsed_data, offset);
            offset += 4;
            ClientReceiver.recv_entity_position(_connection, server_entity_id, x, y, z);
            break; }
        case 5:{
            uint offset = 0;
            if (offset + 2 > _payload_len) { return; }
            ushort guild_id = MrsGen.get_u16(parsed_data, offset);
            offset += 2;
            ClientReceiver.recv_guild_mixing(_connection, guild_id);
            break; }
        case 6:{
            uint offset = 0;
            uint server_addrs_len;
            if (offset + 4 > _payload_len) { return; }
            server_addrs_len = MrsGen.get_u32(parsed_data, offset);
            offset += 4;
            // Entries are two bytes each, so the count is bounded by half the remaining bytes,
            // rounded down: with 7 bytes left after the count, at most 3 entries pass.
            if (server_addrs_len > (_payload_len - offset) / 2) { return; }
            ushort[] server_addrs = new ushort[server_addrs_len];
            for (uint i0 = 0; i0 < server_addrs_len; i0++) {
                if (offset + 2 > _payload_len) { return; }
                server_addrs[i0] = MrsGen.get_u16(parsed_data, offset);
                offset += 2;
            }
            ClientReceiver.recv_mixing_addr(_connection, server_addrs);
            break; }
        case 7:{
            uint offset = 0;
            uint map_data_len;
            if (offset + 4 > _payload_len) { return; }
            map_data_len = MrsGen.get_u32(parsed_data, offset);
            offset += 4;
            // Same length guard as the other byte arrays; here the data follows a bare 4-byte
            // length at offset 4.
            if (map_data_len > _payload_len - offset) { return; }
            byte[] map_data = new byte[map_data_len];
            for (uint i0 = 0; i0 < map_data_len; i0++) {
                if (offset + 1 > _payload_len) { return; }
                map_data[i0] = MrsGen.get_u8(parsed_data, offset);
                offset += 1;
            }
            ClientReceiver.recv_map_update(_connection, map_data);
            break; }
        case 12:{
            uint offset = 0;
            // Layout: 8-byte target user id, 8-byte sender entity id, 2-byte type, 4-byte length,
            // then the data, which therefore starts at offset 22.
            if (offset + 8 > _payload_len) { return; }
            ulong to_user_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            if (offset + 8 > _payload_len) { return; }
            ulong from_entity_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            if (offset + 2 > _payload_len) { return; }
            ushort type = MrsGen.get_u16(parsed_data, offset);
            offset += 2;
            uint data_len;
            if (offset + 4 > _payload_len) { return; }
            data_len = MrsGen.get_u32(parsed_data, offset);
            offset += 4;
            if (data_len > _payload_len - offset) { return; }
            byte[] data = new byte[data_len];
            for (uint i5 = 0; i5 < data_len; i5++) {
                if (offset + 1 > _payload_len) { return; }
                data[i5] = MrsGen.get_u8(parsed_data, offset);
                offset += 1;
            }
            ClientReceiver.recv_unicast_result(_connection, to_user_id, from_entity_id, type, data);
            break; }
        case 14:{
            uint offset = 0;
            if (offset + 8 > _payload_len) { return; }
            ulong server_entity_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            if (offset + 8 > _payload_len) { return; }
            // This uuid is read as an 8-byte double and handed on as such; 18 bytes in all with
            // the entity id and seat.
            double uuid = MrsGen.get_f64(parsed_data, offset);
            offset += 8;
            if (offset + 2 > _payload_len) { return; }
            ushort seat = MrsGen.get_u16(parsed_data, offset);
            offset += 2;
            ClientReceiver.recv_entity_create_result(_connection, server_entity_id, uuid, seat);
            break; }
        case 16:{
            uint offset = 0;
            if (offset + 8 > _payload_len) { return; }
            ulong server_entity_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            ClientReceiver.recv_entity_remove_notify(_connection, server_entity_id);
            break; }
        case 20:{
            uint offset = 0;
            if (offset + 8 > _payload_len) { return; }
            ulong server_entity_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            if (offset + 8 > _payload_len) { return; }
            ulong user_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            ClientReceiver.recv_entity_holder(_connection, server_entity_id, user_id);
            break; }
        case 22:{
            uint offset = 0;
            if (offset + 4 > _payload_len) { return; }
            // A 4-byte float, the same width as the send_time that send_ping writes, followed by
            // an 8-byte double; 12 bytes in all.
            float send_time = MrsGen.get_f32(parsed_data, offset);
            offset += 4;
            if (offset + 8 > _payload_len) { return; }
            double recv_time = MrsGen.get_f64(parsed_data, offset);
            offset += 8;
            ClientReceiver.recv_pong(_connection, send_time, recv_time);
            break; }
        case 25:{
            uint offset = 0;
            if (offset + 8 > _payload_len) { return; }
            // The fixed part is 8+8+8+4 = 28 bytes before the 4-byte custom field length, so the
            // custom bytes start at offset 32.
            ulong request_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            if (offset + 8 > _payload_len) { return; }
            ulong server_entity_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            if (offset + 8 > _payload_len) { return; }
            ulong uuid = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            if (offset + 4 > _payload_len) { return; }
            int user_data = MrsGen.get_i32(parsed_data, offset);
            offset += 4;
            uint custom_field_len;
            if (offset + 4 > _payload_len) { return; }
            custom_field_len = MrsGen.get_u32(parsed_data, offset);
            offset += 4;
            if (custom_field_len > _payload_len - offset) { return; }
            byte[] custom_field = new byte[custom_field_len];
            for (uint i6 = 0; i6 < custom_field_len; i6++) {
                if (offset + 1 > _payload_len) { return; }
                custom_field[i6] = MrsGen.get_u8(parsed_data, offset);
                offset += 1;
            }
            ClientReceiver.recv_entity_query_result(_connection, request_id, server_entity_id, uuid, user_data, custom_field);
            break; }
        case 26:{
            uint offset = 0;
            if (offset + 2 > _payload_len) { return; }
            // Layout: 2-byte level, 4-byte length, data; the data starts at offset 6.
            ushort level = MrsGen.get_u16(parsed_data, offset);
            offset += 2;
            uint data_len;
            if (offset + 4 > _payload_len) { return; }
            data_len = MrsGen.get_u32(parsed_data, offset);
            offset += 4;
            if (data_len > _payload_len - offset) { return; }
            byte[] data = new byte[data_len];
            for (uint i1 = 0; i1 < data_len; i1++) {
                if (offset + 1 > _payload_len) { return; }
                data[i1] = MrsGen.get_u8(parsed_data, offset);
                offset += 1;
            }
            ClientReceiver.recv_sys_msg(_connection, level, data);
            break; }
        case 28:{
            uint offset = 0;
            if (offset + 8 > _payload_len) { return; }
            ulong userid = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            ClientReceiver.recv_pchat_ask(_connection, userid);
            break; }
        case 30:{
            // This record type carries no fields, so the payload is not examined and any bytes in
            // it are ignored.
            ClientReceiver.recv_pchat_request_fail(_connection);
            break; }
        case 31:{
            uint offset = 0;
            if (offset + 2 > _payload_len) { return; }
            ushort port = MrsGen.get_u16(parsed_data, offset);
            offset += 2;
            ClientReceiver.recv_pchat_request_result(_connection, port);
            break; }
        case 33:{
            // Fieldless like case 30; the payload length is not checked.
            ClientReceiver.recv_pchat_stop_result(_connection);
            break; }
        case 36:{
            uint offset = 0;
            if (offset + 8 > _payload_len) { return; }
            // Here the type field is a single byte, unlike the 2-byte type in cases 3 and 12, so
            // the length prefix sits at offset 9 and the data at 13.
            ulong sender_id = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            if (offset + 1 > _payload_len) { return; }
            byte type = MrsGen.get_u8(parsed_data, offset);
            offset += 1;
            uint data_len;
            if (offset + 4 > _payload_len) { return; }
            data_len = MrsGen.get_u32(parsed_data, offset);
            offset += 4;
            if (data_len > _payload_len - offset) { return; }
            byte[] data = new byte[data_len];
            for (uint i3 = 0; i3 < data_len; i3++) {
                if (offset + 1 > _payload_len) { return; }
                data[i3] = MrsGen.get_u8(parsed_data, offset);
                offset += 1;
            }
            ClientReceiver.recv_tchat_result(_connection, sender_id, type, data);
            break; }
        case 37:{
            uint offset = 0;
            if (offset + 1 > _payload_len) { return; }
            // Three one-byte limits read in order; a payload shorter than 3 bytes drops the
            // record.
            byte limit_time = MrsGen.get_u8(parsed_data, offset);
            offset += 1;
            if (offset + 1 > _payload_len) { return; }
            byte asset_get_limit_time = MrsGen.get_u8(parsed_data, offset);
            offset += 1;
            if (offset + 1 > _payload_len) { return; }
            byte receive_limit_time = MrsGen.get_u8(parsed_data, offset);
            offset += 1;
            ClientReceiver.recv_tchat_limit(_connection, limit_time, asset_get_limit_time, receive_limit_time);
            break; }
        case 39:{
            uint offset = 0;
            if (offset + 8 > _payload_len) { return; }
            ulong serial_number = MrsGen.get_u64(parsed_data, offset);
            offset += 8;
            ClientReceiver.recv_get_serial_number_result(_connection, serial_number);
            break; }
        case 40:{
            uint offset = 0;
            if (offset + 2 > _payload_len) { return; }
            // Layout: 2-byte world id, 4-byte length, data starting at offset 6.
            ushort from_world_id = MrsGen.get_u16(parsed_data, offset);
            offset += 2;
            uint data_len;
            if (offset + 4 > _payload_len) { return; }
            data_len = MrsGen.get_u32(parsed_data, offset);
            offset += 4;
            if (data_len > _payload_len - offset) { return; }
            byte[] data = new byte[data_len];
            for (uint i1 = 0; i1 < data_len; i1++) {
                if (offset + 1 > _payload_len) { return; }
                data[i1] = MrsGen.get_u8(parsed_data, offset);
                offset += 1;
            }
            ClientReceiver.recv_world_message(_connection, from_world_id, data);
            break; }
        default:
            // Unknown payload types are logged to the console and dropped; nothing is answered.
            Console.WriteLine("invalid payload_type:{0:d}", _payload_type);
            break;
        }
    }

    /// <summary>
    /// Builds the join record: world id, user id and access key as 8-byte values, then sync_offset
    /// and max_len as 2-byte values, 28 bytes in all, which is byte_len. Sent as payload type 1
    /// with options 0.
    /// </summary>
    public static uint send_join(IntPtr conn,ulong world_id,ulong user_id,ulong access_key,ushort sync_offset,ushort max_len){
        uint offset = 0;
        uint byte_len = 28;
        // Only a zero-sized record reaches this; it keeps the buffer non-empty, which matters for
        // send_pchat_stop and send_get_serial_number.
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        // Each field is guarded by a check that it fits before it is written. With byte_len
        // computed from the fixed layout these do not trip here, but a failing one returns 0
        // before write_func is called.
        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, world_id);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, user_id);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, access_key);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if (offset + 2 > bufsz) { return 0; }
        MrsGen.set_u16(parsed_data, offset, sync_offset);
        offset += 2;
        if (offset > bufsz) { return 0; }

        if (offset + 2 > bufsz) { return 0; }
        MrsGen.set_u16(parsed_data, offset, max_len);
        offset += 2;
        if (offset > bufsz) { return 0; }

        // Only the used prefix, offset bytes, is handed to write_func. The result is that length
        // when write_func returns true and 0 otherwise, so a nonzero result means the write was
        // accepted.
        if(write_func((IntPtr) conn, 0, 1, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Layout: 8-byte entity id, three 4-byte coordinates, 2-byte offset_ts, 4-byte float pf,
    /// 1-byte broadcast flag, 4-byte data length, then data. The fixed part is 31 bytes, and 31
    /// plus the 2048-byte data limit gives 2079; a 100-byte data array yields 131 bytes written.
    /// Payload type 8.
    /// </summary>
    public static uint send_entity_nearcast_pos(IntPtr conn,ulong server_entity_id,int x,int y,int z,ushort offset_ts,float pf,byte broadcast,byte[] data){
        uint offset = 0;
        uint byte_len = 2079;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, server_entity_id);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_i32(parsed_data, offset, x);
        offset += 4;
        if (offset > bufsz) { return 0; }

        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_i32(parsed_data, offset, y);
        offset += 4;
        if (offset > bufsz) { return 0; }

        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_i32(parsed_data, offset, z);
        offset += 4;
        if (offset > bufsz) { return 0; }

        if (offset + 2 > bufsz) { return 0; }
        MrsGen.set_u16(parsed_data, offset, offset_ts);
        offset += 2;
        if (offset > bufsz) { return 0; }

        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_f32(parsed_data, offset, pf);
        offset += 4;
        if (offset > bufsz) { return 0; }

        if (offset + 1 > bufsz) { return 0; }
        MrsGen.set_u8(parsed_data, offset, broadcast);
        offset += 1;
        if (offset > bufsz) { return 0; }

        // Checking the limit before the prefix is written means oversized data never reaches the
        // buffer, so the per-byte checks below only back it up. A null data array throws here.
        if(data.Length>2048){ return 0; } //Max Channel Data Length
        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_u32(parsed_data, offset, (uint)data.Length);
        offset += 4;
        for (uint i28 = 0; i28 < data.Length; i28++) {
            if (offset + 1 > bufsz) { return 0; }
            MrsGen.set_u8(parsed_data, offset, data[i28]);
            offset += 1;
        }
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 8, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Same as send_entity_nearcast_pos without the coordinates: 8+2+4+1+4 = 19 fixed bytes plus up
    /// to 2048 data bytes gives 2067. Payload type 9.
    /// </summary>
    public static uint send_entity_nearcast(IntPtr conn,ulong server_entity_id,ushort offset_ts,float pf,byte broadcast,byte[] data){
        uint offset = 0;
        uint byte_len = 2067;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, server_entity_id);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if (offset + 2 > bufsz) { return 0; }
        MrsGen.set_u16(parsed_data, offset, offset_ts);
        offset += 2;
        if (offset > bufsz) { return 0; }

        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_f32(parsed_data, offset, pf);
        offset += 4;
        if (offset > bufsz) { return 0; }

        if (offset + 1 > bufsz) { return 0; }
        MrsGen.set_u8(parsed_data, offset, broadcast);
        offset += 1;
        if (offset > bufsz) { return 0; }

        if(data.Length>2048){ return 0; } //Max Channel Data Length
        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_u32(parsed_data, offset, (uint)data.Length);
        offset += 4;
        for (uint i27 = 0; i27 < data.Length; i27++) {
            if (offset + 1 > bufsz) { return 0; }
            MrsGen.set_u8(parsed_data, offset, data[i27]);
            offset += 1;
        }
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 9, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Layout: 8-byte user id, 2-byte offset_ts, 4-byte length, data; 14 + 2048 = 2062. Payload
    /// type 10.
    /// </summary>
    public static uint send_user_unicast(IntPtr conn,ulong to_user_id,ushort offset_ts,byte[] data){
        uint offset = 0;
        uint byte_len = 2062;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, to_user_id);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if (offset + 2 > bufsz) { return 0; }
        MrsGen.set_u16(parsed_data, offset, offset_ts);
        offset += 2;
        if (offset > bufsz) { return 0; }

        if(data.Length>2048){ return 0; } //Max Channel Data Length
        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_u32(parsed_data, offset, (uint)data.Length);
        offset += 4;
        for (uint i27 = 0; i27 < data.Length; i27++) {
            if (offset + 1 > bufsz) { return 0; }
            MrsGen.set_u8(parsed_data, offset, data[i27]);
            offset += 1;
        }
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 10, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Same layout and size as send_user_unicast, with an entity id in the first field and payload
    /// type 11.
    /// </summary>
    public static uint send_entity_unicast(IntPtr conn,ulong to_entity_id,ushort offset_ts,byte[] data){
        uint offset = 0;
        uint byte_len = 2062;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, to_entity_id);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if (offset + 2 > bufsz) { return 0; }
        MrsGen.set_u16(parsed_data, offset, offset_ts);
        offset += 2;
        if (offset > bufsz) { return 0; }

        if(data.Length>2048){ return 0; } //Max Channel Data Length
        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_u32(parsed_data, offset, (uint)data.Length);
        offset += 4;
        for (uint i27 = 0; i27 < data.Length; i27++) {
            if (offset + 1 > bufsz) { return 0; }
            MrsGen.set_u8(parsed_data, offset, data[i27]);
            offset += 1;
        }
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 11, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Layout: 4-byte float lifetime, three 4-byte coordinates, 4-byte data length, data, then
    /// 2-byte max_len and 1-byte option. Because the data sits in the middle, the last two fields
    /// move with its length: 10 data bytes put max_len at offset 30 and option at 32, for 33 bytes
    /// in all. 23 fixed bytes plus 2048 gives 2071. Payload type 13.
    /// </summary>
    public static uint send_entity_create(IntPtr conn,float lifetime,int x,int y,int z,byte[] data,ushort max_len,byte option){
        uint offset = 0;
        uint byte_len = 2071;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_f32(parsed_data, offset, lifetime);
        offset += 4;
        if (offset > bufsz) { return 0; }

        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_i32(parsed_data, offset, x);
        offset += 4;
        if (offset > bufsz) { return 0; }

        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_i32(parsed_data, offset, y);
        offset += 4;
        if (offset > bufsz) { return 0; }

        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_i32(parsed_data, offset, z);
        offset += 4;
        if (offset > bufsz) { return 0; }

        if(data.Length>2048){ return 0; } //Max Channel Data Length
        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_u32(parsed_data, offset, (uint)data.Length);
        offset += 4;
        for (uint i31 = 0; i31 < data.Length; i31++) {
            if (offset + 1 > bufsz) { return 0; }
            MrsGen.set_u8(parsed_data, offset, data[i31]);
            offset += 1;
        }
        if (offset > bufsz) { return 0; }

        if (offset + 2 > bufsz) { return 0; }
        MrsGen.set_u16(parsed_data, offset, max_len);
        offset += 2;
        if (offset > bufsz) { return 0; }

        if (offset + 1 > bufsz) { return 0; }
        MrsGen.set_u8(parsed_data, offset, (byte)option);
        offset += 1;
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 13, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// A single 8-byte entity id, payload type 15.
    /// </summary>
    public static uint send_entity_remove(IntPtr conn,ulong server_entity_id){
        uint offset = 0;
        uint byte_len = 8;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, server_entity_id);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 15, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// A single one-byte disconnect flag, payload type 17.
    /// </summary>
    public static uint send_leave(IntPtr conn,byte disconnect){
        uint offset = 0;
        uint byte_len = 1;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 1 > bufsz) { return 0; }
        MrsGen.set_u8(parsed_data, offset, (byte)disconnect);
        offset += 1;
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 17, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Same 8-byte layout as send_entity_remove, payload type 18.
    /// </summary>
    public static uint send_entity_set_holder(IntPtr conn,ulong server_entity_id){
        uint offset = 0;
        uint byte_len = 8;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, server_entity_id);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 18, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Same 8-byte layout again, payload type 19.
    /// </summary>
    public static uint send_entity_release_holder(IntPtr conn,ulong server_entity_id){
        uint offset = 0;
        uint byte_len = 8;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, server_entity_id);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 19, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Writes only the 4-byte send_time. Unlike the other send methods here, which pass 0, it
    /// forwards the caller's options to write_func, outside the payload. Payload type 21.
    /// </summary>
    public static uint send_ping(IntPtr conn,ushort options,float send_time){
        uint offset = 0;
        uint byte_len = 4;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_f32(parsed_data, offset, send_time);
        offset += 4;
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, options, 21, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// A single 8-byte entity id, payload type 23.
    /// </summary>
    public static uint send_entity_query(IntPtr conn,ulong server_entity_id){
        uint offset = 0;
        uint byte_len = 8;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, server_entity_id);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 23, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// The uuid is written as an 8-byte unsigned integer, payload type 24.
    /// </summary>
    public static uint send_uuid_query(IntPtr conn,ulong uuid){
        uint offset = 0;
        uint byte_len = 8;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, uuid);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 24, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// A single 8-byte user id, payload type 27.
    /// </summary>
    public static uint send_pchat_request(IntPtr conn,ulong userid){
        uint offset = 0;
        uint byte_len = 8;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, userid);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 27, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// The result code comes first, in whatever width Defs.set_ResultCode reports, then two 8-byte
    /// user ids. The 20-byte buffer leaves 4 bytes for the code; if it took more, a later fit check
    /// returns 0. Payload type 29.
    /// </summary>
    public static uint send_pchat_ask_result(IntPtr conn,ResultCode result_code,ulong caller_userid,ulong self_userid){
        uint offset = 0;
        uint byte_len = 20;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        // set_ResultCode receives the room left and returns the bytes it wrote, with 0 meaning
        // failure, which aborts the send.
        uint byte_len2; if ((byte_len2 = Defs.set_ResultCode(parsed_data, offset, result_code, bufsz - offset)) == 0) { return 0; }
        if (offset + byte_len2 > bufsz) { return 0; }
        offset += byte_len2;
        if (offset > bufsz) { return 0; }

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, caller_userid);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, self_userid);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 29, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// No fields: offset stays 0, so write_func gets a one-byte buffer with length 0, and the
    /// method returns 0 on both branches. Payload type 32.
    /// </summary>
    public static uint send_pchat_stop(IntPtr conn){
        uint offset = 0;
        uint byte_len = 0;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];

        if(write_func((IntPtr) conn, 0, 32, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Layout: 1-byte type, 4-byte length, up to 768 data bytes; 5 + 768 = 773. Payload type 34.
    /// </summary>
    public static uint send_tchat(IntPtr conn,byte type,byte[] data){
        uint offset = 0;
        uint byte_len = 773;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 1 > bufsz) { return 0; }
        MrsGen.set_u8(parsed_data, offset, type);
        offset += 1;
        if (offset > bufsz) { return 0; }

        // Chat sends cap data at 768 bytes, lower than the 2048 used by the entity and unicast
        // sends.
        if(data.Length>768){ return 0; } //Max Channel Data Length
        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_u32(parsed_data, offset, (uint)data.Length);
        offset += 4;
        for (uint i7 = 0; i7 < data.Length; i7++) {
            if (offset + 1 > bufsz) { return 0; }
            MrsGen.set_u8(parsed_data, offset, data[i7]);
            offset += 1;
        }
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 34, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// 8-byte user id, 4-byte length and up to 768 bytes, giving 780. Payload type 35.
    /// </summary>
    public static uint send_whisper(IntPtr conn,ulong userid,byte[] data){
        uint offset = 0;
        uint byte_len = 780;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 8 > bufsz) { return 0; }
        MrsGen.set_u64(parsed_data, offset, userid);
        offset += 8;
        if (offset > bufsz) { return 0; }

        if(data.Length>768){ return 0; } //Max Channel Data Length
        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_u32(parsed_data, offset, (uint)data.Length);
        offset += 4;
        for (uint i8 = 0; i8 < data.Length; i8++) {
            if (offset + 1 > bufsz) { return 0; }
            MrsGen.set_u8(parsed_data, offset, data[i8]);
            offset += 1;
        }
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 35, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Fieldless like send_pchat_stop: length 0 is passed and 0 is returned in both outcomes.
    /// Payload type 38.
    /// </summary>
    public static uint send_get_serial_number(IntPtr conn){
        uint offset = 0;
        uint byte_len = 0;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];

        if(write_func((IntPtr) conn, 0, 38, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Like send_tchat plus a one-byte flag after the data, so the flag lands at offset 5 plus the
    /// data length; 774-byte buffer. Payload type 41.
    /// </summary>
    public static uint send_text_chat(IntPtr conn,byte type,byte[] data,byte is_send_all_parallel_world){
        uint offset = 0;
        uint byte_len = 774;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 1 > bufsz) { return 0; }
        MrsGen.set_u8(parsed_data, offset, type);
        offset += 1;
        if (offset > bufsz) { return 0; }

        if(data.Length>768){ return 0; } //Max Channel Data Length
        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_u32(parsed_data, offset, (uint)data.Length);
        offset += 4;
        for (uint i13 = 0; i13 < data.Length; i13++) {
            if (offset + 1 > bufsz) { return 0; }
            MrsGen.set_u8(parsed_data, offset, data[i13]);
            offset += 1;
        }
        if (offset > bufsz) { return 0; }

        if (offset + 1 > bufsz) { return 0; }
        MrsGen.set_u8(parsed_data, offset, (byte)is_send_all_parallel_world);
        offset += 1;
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 41, parsed_data, offset)){return offset;}else{return 0;}
    }

    /// <summary>
    /// Same layout and 773-byte size as send_tchat, payload type 42.
    /// </summary>
    public static uint send_text_chat_event_all(IntPtr conn,byte type,byte[] data){
        uint offset = 0;
        uint byte_len = 773;
        if(byte_len==0){byte_len=1;}
        byte[] parsed_data = new byte[byte_len];
        uint bufsz = byte_len;

        if (offset + 1 > bufsz) { return 0; }
        MrsGen.set_u8(parsed_data, offset, type);
        offset += 1;
        if (offset > bufsz) { return 0; }

        if(data.Length>768){ return 0; } //Max Channel Data Length
        if (offset + 4 > bufsz) { return 0; }
        MrsGen.set_u32(parsed_data, offset, (uint)data.Length);
        offset += 4;
        for (uint i12 = 0; i12 < data.Length; i12++) {
            if (offset + 1 > bufsz) { return 0; }
            MrsGen.set_u8(parsed_data, offset, data[i12]);
            offset += 1;
        }
        if (offset > bufsz) { return 0; }

        if(write_func((IntPtr) conn, 0, 42, parsed_data, offset)){return offset;}else{return 0;}
    }
}

    /// <summary>
    /// Plain holder with the same fields in the same order as the send_join arguments; the code
    /// shown never serialises it.
    /// </summary>
    public class join_t {
        public ulong world_id;
        public ulong user_id;
        public ulong access_key;
        public ushort sync_offset;
        public ushort max_len;

        public join_t () {}
        public join_t (
          ulong world_id,
          ulong user_id,
          ulong access_key,
          ushort sync_offset,
          ushort max_len){
            this.world_id = world_id;
            this.user_id = user_id;
            this.access_key = access_key;
            this.sync_offset = sync_offset;
            this.max_len = max_len;
        }
    }
    /// <summary>
    /// Holder for the two fields a payload type 2 record carries. readRecordCallback passes those
    /// fields to ClientReceiver.recv_join_result as separate arguments, not through this class.
    /// </summary>
    public class join_result_t {
        public ResultCode result_code;
        public ulong entity_id;

        public join_result_t () {}
        public join_result_t (
          ResultCode result_code,
          ulong entity_id){
            this.result_code = result_code;
            this.entity_id = entity_id;
        }
    }
}
