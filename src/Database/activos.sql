-- Schema activos of the fixed-assets module: tables, sequences, the view vw_departamentos and the
-- activos.sp_* functions the library calls. Loaded after the ERP schemas it reads.

CREATE SCHEMA activos;

CREATE SEQUENCE activos.marca_id;
CREATE SEQUENCE activos.modelo_id;
CREATE SEQUENCE activos.clase_id;
CREATE SEQUENCE activos.subclase_id;
CREATE SEQUENCE activos.clase_campo_id;
CREATE SEQUENCE activos.categoria_id;
CREATE SEQUENCE activos.ubicacion_id;
CREATE SEQUENCE activos.proveedor_id;
CREATE SEQUENCE activos.tipo_activo_id;
CREATE SEQUENCE activos.toma_inventario_esado_id;
CREATE SEQUENCE activos.tipo_depreciacion_id;
CREATE SEQUENCE activos.activo_id;
CREATE SEQUENCE activos.inventario_campo_id;
CREATE SEQUENCE activos.inventario_compra_id;
CREATE SEQUENCE activos.activo_mejora_id;
CREATE SEQUENCE activos.nota_id;
CREATE SEQUENCE activos.depreciacion_estimada_id;
CREATE SEQUENCE activos.depreciacion_token_id;
CREATE SEQUENCE activos.egreso_id;
CREATE SEQUENCE activos.transferencia_id;
CREATE SEQUENCE activos.transferencia_detalle_id;
CREATE SEQUENCE activos.toma_inventario_id;
CREATE SEQUENCE activos.toma_inventario_detalle_id;

CREATE VIEW activos.vw_departamentos AS
    SELECT deptoid AS id, descripcion FROM contabilidad.departamentos;

CREATE TABLE activos.marcas (
    id integer PRIMARY KEY,
    nombre text NOT NULL
);

CREATE TABLE activos.modelos (
    id integer PRIMARY KEY,
    marca_id integer NOT NULL,
    nombre text NOT NULL
);

CREATE TABLE activos.clases (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    codigo text NOT NULL,
    cuenta_activo text NOT NULL,
    cuenta_depreciacion text NOT NULL,
    cuenta_depreciacion_acumulada text NOT NULL
);

CREATE TABLE activos.subclases (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    clase_id integer NOT NULL,
    codigo text NOT NULL
);

CREATE TABLE activos.clases_campos (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    descripcion text NOT NULL,
    clase_id integer NOT NULL,
    requerido boolean NOT NULL
);

CREATE TABLE activos.categorias (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    cuenta_activos text NOT NULL,
    cuenta_depreciacion text NOT NULL,
    cuenta_depreciacion_acum text NOT NULL
);

CREATE TABLE activos.ubicaciones (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    sucursal text NOT NULL
);

CREATE TABLE activos.proveedores (
    id text PRIMARY KEY,
    nombre text NOT NULL
);

CREATE TABLE activos.tipos (
    id integer PRIMARY KEY,
    nombre text NOT NULL
);

CREATE TABLE activos.tipos_egresos (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    cuenta_debe text NOT NULL,
    cuenta_haber text NOT NULL,
    cuenta_debe1 text NOT NULL
);

CREATE TABLE activos.toma_inventario_estados (
    id integer PRIMARY KEY,
    descripcion text NOT NULL
);

CREATE TABLE activos.configuraciones (
    key text PRIMARY KEY,
    value text NOT NULL
);

CREATE TABLE activos.tipos_depreciaciones (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    stored_procedure text NOT NULL
);

CREATE TABLE activos.inventario (
    id integer PRIMARY KEY,
    modelo_id integer NOT NULL,
    proveedor_id text NOT NULL,
    ubicacion_id integer,
    codigo text NOT NULL,
    descripcion text NOT NULL,
    serie text NOT NULL,
    fecha_ingreso timestamp NOT NULL,
    valor_adquisicion numeric NOT NULL,
    meses_depreciacion integer NOT NULL,
    valor_residual numeric NOT NULL,
    depreciable boolean NOT NULL,
    depreciacion_mes numeric NOT NULL,
    asignado_a text NOT NULL,
    responsable text NOT NULL,
    metodo_depreciacion_id integer NOT NULL,
    valor_libros numeric NOT NULL,
    depreciacion_acum_anios numeric NOT NULL,
    depreciacion_acum_meses numeric NOT NULL,
    moneda_id integer NOT NULL,
    estado text NOT NULL,
    departamento_id integer,
    fechaposteo timestamp NOT NULL DEFAULT now(),
    tasa_depreciacion numeric NOT NULL,
    clase_id integer NOT NULL,
    subclase_id integer NOT NULL,
    partida_ingreso integer NOT NULL DEFAULT 0,
    sucursal text NOT NULL,
    depreciacion_token_id integer NOT NULL,
    status_id integer NOT NULL,
    valor_mercado numeric NOT NULL
);

CREATE TABLE activos.inventario_campos (
    id integer PRIMARY KEY,
    activo_id integer NOT NULL,
    campo_id integer NOT NULL,
    valor text NOT NULL
);

CREATE TABLE activos.inventario_compras (
    id integer PRIMARY KEY,
    descripcion text NOT NULL,
    tipo text NOT NULL,
    numero_factura text NOT NULL,
    numero_cheque text NOT NULL,
    activo_id integer NOT NULL,
    numero_cuenta text NOT NULL,
    codigo_banco integer
);

CREATE TABLE activos.inventario_mejoras (
    id integer PRIMARY KEY,
    activo_id integer NOT NULL,
    mejora_id integer NOT NULL,
    tipo text NOT NULL,
    valor_libros numeric NOT NULL,
    depreciacion_acum numeric NOT NULL
);

CREATE TABLE activos.notas (
    id integer PRIMARY KEY,
    activo_id integer NOT NULL,
    nota text NOT NULL,
    fecha timestamp NOT NULL
);

CREATE TABLE activos.depreciaciones_estimadas (
    id integer PRIMARY KEY DEFAULT nextval('activos.depreciacion_estimada_id'),
    fecha timestamp NOT NULL,
    activo_id integer NOT NULL,
    valor numeric NOT NULL,
    numero integer NOT NULL,
    token_id integer
);

CREATE TABLE activos.depreciaciones_contabilidad_batch (
    id serial PRIMARY KEY,
    numero_partida integer NOT NULL
);

CREATE TABLE activos.depreciaciones_contabilidad (
    id serial PRIMARY KEY,
    batch_id integer NOT NULL,
    activo_id integer NOT NULL,
    cuenta text NOT NULL,
    sucursal text,
    departamento_id integer,
    debe numeric NOT NULL,
    haber numeric NOT NULL
);

CREATE TABLE activos.depreciacion_batch (
    id serial PRIMARY KEY,
    fecha timestamp NOT NULL,
    descripcion text NOT NULL,
    tipo text NOT NULL,
    usuario text NOT NULL,
    contabilidad_batch_id integer NOT NULL
);

CREATE TABLE activos.depreciaciones (
    id serial PRIMARY KEY,
    batch_id integer NOT NULL,
    activo_id integer NOT NULL,
    numero integer NOT NULL,
    valor numeric NOT NULL,
    depreciacion_acumulada numeric NOT NULL,
    valor_libros numeric NOT NULL,
    departamento_id integer,
    ubicacion_id integer,
    sucursal text
);

CREATE TABLE activos.depreciaciones_log (
    mes integer NOT NULL,
    anio integer NOT NULL,
    descripcion text,
    PRIMARY KEY (mes, anio)
);

CREATE TABLE activos.egresos (
    id integer PRIMARY KEY,
    codigo text NOT NULL,
    fecha timestamp NOT NULL,
    activo_id integer NOT NULL,
    tipo_egreso_id integer NOT NULL,
    beneficiario text NOT NULL,
    precio_venta numeric NOT NULL,
    valor_libros numeric NOT NULL,
    observaciones text NOT NULL,
    partida_egreso integer NOT NULL DEFAULT 0
);

CREATE TABLE activos.transferencias (
    id integer PRIMARY KEY,
    codigo text NOT NULL,
    fecha timestamp NOT NULL,
    ubicacion_id_destino integer NOT NULL,
    asignado_a text NOT NULL,
    responsable text NOT NULL,
    tipo integer NOT NULL,
    departamento_id integer NOT NULL,
    usuario text NOT NULL,
    usuario_aprobador text,
    transferencia_aprobada boolean NOT NULL DEFAULT false
);

CREATE TABLE activos.transferencias_detalles (
    id integer PRIMARY KEY,
    transferencia_id integer NOT NULL,
    activo_id integer NOT NULL,
    ubicacion_id integer NOT NULL,
    asignado_a text NOT NULL,
    responsable text NOT NULL,
    departamento_id integer NOT NULL,
    depreciacion_batch_id integer NOT NULL DEFAULT 0,
    contabilidad_batch_id integer NOT NULL DEFAULT 0
);

CREATE TABLE activos.toma_inventarios (
    id integer PRIMARY KEY,
    fecha timestamp NOT NULL,
    clase_id integer NOT NULL,
    sucursal text NOT NULL,
    departamento_id integer NOT NULL,
    ubicacion_id integer NOT NULL,
    observaciones text NOT NULL,
    estado text NOT NULL,
    responsable text NOT NULL
);

CREATE TABLE activos.toma_inventario_detalles (
    id integer PRIMARY KEY,
    toma_id integer NOT NULL,
    activo_id integer NOT NULL,
    estado_id integer,
    observaciones text NOT NULL,
    encontrado boolean NOT NULL,
    encontrado_con_handheld boolean NOT NULL DEFAULT false
);

-- A value converted from one currency to another with the rates of contabilidad.monedas.
CREATE FUNCTION activos.sp_cambio(moneda_origen integer, moneda_destino integer, valor numeric)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN moneda_origen = moneda_destino THEN valor
                ELSE round(valor * (SELECT tasa_cambio FROM contabilidad.monedas WHERE codigomoneda = moneda_origen)
                                 / (SELECT tasa_cambio FROM contabilidad.monedas WHERE codigomoneda = moneda_destino), 2)
           END
$$;

-- Straight-line schedule: (valor - acumulada - residual) / meses a month, for meses months from fecha;
-- no rows when meses is 0.
CREATE FUNCTION activos.sp_depreciacion_lineal(valor numeric, meses integer, acumulada numeric, residual numeric, fecha date)
RETURNS TABLE (numero integer, fecha timestamp, valor numeric) LANGUAGE sql STABLE AS $$
    SELECT n, sp_depreciacion_lineal.fecha + (n - 1) * interval '1 month',
           (sp_depreciacion_lineal.valor - acumulada - residual) / NULLIF(meses, 0)
    FROM generate_series(1, meses) AS n
$$;

-- The same schedule stored for an asset in depreciaciones_estimadas under a new token, which it returns.
CREATE FUNCTION activos.sp_depreciacion_lineal(activo_id integer, valor numeric, meses integer, acumulada numeric, residual numeric, fecha date)
RETURNS TABLE (token integer) LANGUAGE plpgsql AS $$
DECLARE
    nuevo integer := nextval('activos.depreciacion_token_id');
BEGIN
    INSERT INTO activos.depreciaciones_estimadas (fecha, activo_id, valor, numero, token_id)
    SELECT s.fecha, sp_depreciacion_lineal.activo_id, s.valor, s.numero, nuevo
    FROM activos.sp_depreciacion_lineal(valor, meses, acumulada, residual, fecha) s;
    RETURN QUERY SELECT nuevo;
END
$$;

CREATE FUNCTION activos.sp_get_depreciacion_estimada_token(token integer)
RETURNS SETOF activos.depreciaciones_estimadas LANGUAGE sql STABLE AS $$
    SELECT * FROM activos.depreciaciones_estimadas WHERE token_id = token ORDER BY numero
$$;

CREATE FUNCTION activos.sp_get_depreciacion_estimada_activo(activo integer)
RETURNS SETOF activos.depreciaciones_estimadas LANGUAGE sql STABLE AS $$
    SELECT * FROM activos.depreciaciones_estimadas WHERE activo_id = activo ORDER BY numero
$$;

-- One line of a contabilidad.partida, with its amounts in every currency of contabilidad.monedas.
CREATE FUNCTION activos.sp_partida_linea(p_partida integer, p_cuenta text, p_sucursal text, p_depto integer,
                                         p_moneda integer, p_debe numeric, p_haber numeric)
RETURNS void LANGUAGE plpgsql AS $$
DECLARE
    v_transaccion integer;
BEGIN
    INSERT INTO contabilidad.partidadetalle (numeropartida, codigocuenta, sucursal, depto)
    VALUES (p_partida, p_cuenta, p_sucursal, p_depto)
    RETURNING transaccion INTO v_transaccion;
    INSERT INTO contabilidad.partidadetallesegunmoneda (transaccion, codigomoneda, debe, haber)
    SELECT v_transaccion, codigomoneda, activos.sp_cambio(p_moneda, codigomoneda, p_debe), activos.sp_cambio(p_moneda, codigomoneda, p_haber)
    FROM contabilidad.monedas;
END
$$;

-- A depreciation batch with its accounting batch and partida; returns the batch id.
CREATE FUNCTION activos.sp_crear_batch(p_fecha date, p_descripcion text, p_tipo text, p_usuario text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    v_partida integer;
    v_contabilidad integer;
    v_batch integer;
BEGIN
    INSERT INTO contabilidad.partida (concepto, tipo_partida, fecha)
    VALUES (p_descripcion, 'Depreciacion', p_fecha)
    RETURNING numeropartida INTO v_partida;
    INSERT INTO activos.depreciaciones_contabilidad_batch (numero_partida) VALUES (v_partida)
    RETURNING id INTO v_contabilidad;
    INSERT INTO activos.depreciacion_batch (fecha, descripcion, tipo, usuario, contabilidad_batch_id)
    VALUES (p_fecha, p_descripcion, p_tipo, p_usuario, v_contabilidad)
    RETURNING id INTO v_batch;
    RETURN v_batch;
END
$$;

-- Books in a batch one asset's depreciation for the month of p_mes: the month's estimated amount times
-- p_factor, less what earlier batches booked for that asset and month, on the asset's current department,
-- location and branch, debiting its class's depreciation account and crediting the accumulated one. A full
-- month that is the schedule's last books what is left down to the residual value. depreciaciones holds
-- its amounts in currency 1, the accounting and the asset in the asset's currency.
-- Returns the amount booked, in the asset's currency.
CREATE FUNCTION activos.sp_depreciar_activo(p_batch integer, p_activo integer, p_mes date, p_factor numeric)
RETURNS numeric LANGUAGE plpgsql AS $$
DECLARE
    v_estimada activos.depreciaciones_estimadas%ROWTYPE;
    v_activo activos.inventario%ROWTYPE;
    v_clase activos.clases%ROWTYPE;
    v_contabilidad integer;
    v_partida integer;
    v_monto numeric;
BEGIN
    SELECT * INTO v_estimada FROM activos.depreciaciones_estimadas
    WHERE activo_id = p_activo AND date_trunc('month', fecha) = date_trunc('month', p_mes)
    ORDER BY id DESC LIMIT 1;
    IF NOT FOUND THEN
        RETURN 0;
    END IF;
    SELECT * INTO v_activo FROM activos.inventario WHERE id = p_activo FOR UPDATE;
    IF p_factor = 1 AND v_estimada.numero = (SELECT max(numero) FROM activos.depreciaciones_estimadas
                                             WHERE token_id = v_estimada.token_id) THEN
        v_monto := v_activo.valor_libros - v_activo.valor_residual;
    ELSE
        v_monto := round(v_estimada.valor * p_factor, 2)
            - activos.sp_cambio(1, v_activo.moneda_id, (SELECT COALESCE(sum(valor), 0) FROM activos.depreciaciones
                                                        WHERE activo_id = p_activo AND numero = v_estimada.numero));
    END IF;
    IF v_monto <= 0 THEN
        RETURN 0;
    END IF;

    SELECT * INTO v_clase FROM activos.clases WHERE id = v_activo.clase_id;
    SELECT b.contabilidad_batch_id, cb.numero_partida INTO v_contabilidad, v_partida
    FROM activos.depreciacion_batch b JOIN activos.depreciaciones_contabilidad_batch cb ON cb.id = b.contabilidad_batch_id
    WHERE b.id = p_batch;

    INSERT INTO activos.depreciaciones (batch_id, activo_id, numero, valor, depreciacion_acumulada, valor_libros,
                                        departamento_id, ubicacion_id, sucursal)
    VALUES (p_batch, p_activo, v_estimada.numero, activos.sp_cambio(v_activo.moneda_id, 1, v_monto),
            activos.sp_cambio(v_activo.moneda_id, 1, v_activo.depreciacion_acum_anios + v_activo.depreciacion_acum_meses + v_monto),
            activos.sp_cambio(v_activo.moneda_id, 1, v_activo.valor_libros - v_monto),
            v_activo.departamento_id, v_activo.ubicacion_id, v_activo.sucursal);
    UPDATE activos.inventario
    SET depreciacion_acum_meses = depreciacion_acum_meses + v_monto, valor_libros = valor_libros - v_monto,
        depreciacion_mes = v_estimada.valor
    WHERE id = p_activo;

    INSERT INTO activos.depreciaciones_contabilidad (batch_id, activo_id, cuenta, sucursal, departamento_id, debe, haber)
    VALUES (v_contabilidad, p_activo, v_clase.cuenta_depreciacion, v_activo.sucursal, v_activo.departamento_id, v_monto, 0),
           (v_contabilidad, p_activo, v_clase.cuenta_depreciacion_acumulada, v_activo.sucursal, v_activo.departamento_id, 0, v_monto);
    PERFORM activos.sp_partida_linea(v_partida, v_clase.cuenta_depreciacion, v_activo.sucursal, v_activo.departamento_id,
                                     v_activo.moneda_id, v_monto, 0);
    PERFORM activos.sp_partida_linea(v_partida, v_clase.cuenta_depreciacion_acumulada, v_activo.sucursal, v_activo.departamento_id,
                                     v_activo.moneda_id, 0, v_monto);
    RETURN v_monto;
END
$$;

-- The month's depreciation of every active, depreciable asset, in one batch of tipo 'Mensual', logged in
-- depreciaciones_log. Returns the batch id.
CREATE FUNCTION activos.sp_generar_depreciacion_mensual(p_mes integer, p_anio integer, p_usuario text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    v_fecha date := make_date(p_anio, p_mes, 1);
    v_batch integer;
    v_id integer;
    v_activos integer := 0;
    v_log text;
BEGIN
    v_batch := activos.sp_crear_batch(v_fecha, format('Depreciacion mensual %s/%s', p_mes, p_anio), 'Mensual', p_usuario);
    FOR v_id IN SELECT id FROM activos.inventario WHERE estado = 'Activo' AND depreciable ORDER BY id LOOP
        IF activos.sp_depreciar_activo(v_batch, v_id, v_fecha, 1) > 0 THEN
            v_activos := v_activos + 1;
        END IF;
    END LOOP;
    v_log := format('Lote %s: %s activos depreciados, generado por %s el %s', v_batch, v_activos, p_usuario,
                    to_char(now(), 'DD/MM/YYYY HH24:MI'));
    INSERT INTO activos.depreciaciones_log (mes, anio, descripcion) VALUES (p_mes, p_anio, v_log)
    ON CONFLICT ON CONSTRAINT depreciaciones_log_pkey
    DO UPDATE SET descripcion = activos.depreciaciones_log.descripcion || E'\n' || v_log;
    RETURN v_batch;
END
$$;

-- The same for each month from p_desde to p_hasta, each month in its own batch of tipo p_tipo dated the
-- month's first day, for one asset or, when p_activo is NULL, for all. Returns the last batch id.
CREATE FUNCTION activos.sp_generar_depreciacion_fechas(p_activo integer, p_desde date, p_hasta date, p_tipo text, p_usuario text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    v_batch integer;
    v_mes date;
    v_id integer;
BEGIN
    FOR v_mes IN SELECT generate_series(date_trunc('month', p_desde), p_hasta, interval '1 month')::date LOOP
        v_batch := activos.sp_crear_batch(v_mes, format('Depreciacion %s del %s al %s', to_char(v_mes, 'MM/YYYY'),
                                          to_char(p_desde, 'DD/MM/YYYY'), to_char(p_hasta, 'DD/MM/YYYY')), p_tipo, p_usuario);
        FOR v_id IN SELECT id FROM activos.inventario
                    WHERE (p_activo IS NULL OR id = p_activo) AND estado = 'Activo' AND depreciable ORDER BY id LOOP
            PERFORM activos.sp_depreciar_activo(v_batch, v_id, v_mes, 1);
        END LOOP;
    END LOOP;
    RETURN v_batch;
END
$$;

-- One asset's depreciation for a month up to the day of p_fecha, in a batch of tipo p_tipo
-- ('Transferencia' or 'Egreso'); a transfer's line of that asset records the accounting batch.
-- Returns the batch id.
CREATE FUNCTION activos.sp_generar_depreciacion_fecha(p_activo integer, p_mes integer, p_anio integer, p_fecha date,
                                                      p_tipo text, p_usuario text, p_documento integer)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    v_inicio date := make_date(p_anio, p_mes, 1);
    v_dias numeric := extract(day from v_inicio + interval '1 month' - interval '1 day');
    v_batch integer;
BEGIN
    v_batch := activos.sp_crear_batch(p_fecha, format('Depreciacion por %s al %s', p_tipo, to_char(p_fecha, 'DD/MM/YYYY')),
                                      p_tipo, p_usuario);
    IF (SELECT depreciable FROM activos.inventario WHERE id = p_activo) THEN
        PERFORM activos.sp_depreciar_activo(v_batch, p_activo, v_inicio, extract(day from p_fecha) / v_dias);
    END IF;
    IF p_tipo = 'Transferencia' THEN
        UPDATE activos.transferencias_detalles
        SET contabilidad_batch_id = (SELECT contabilidad_batch_id FROM activos.depreciacion_batch WHERE id = v_batch)
        WHERE transferencia_id = p_documento AND activo_id = p_activo;
    END IF;
    RETURN v_batch;
END
$$;

-- The rows the depreciation batches booked, with the batch's date and type and the asset's code and description.
CREATE VIEW activos.vw_depreciacion_generada AS
    SELECT d.batch_id, b.fecha, b.tipo, d.activo_id, i.codigo, i.descripcion, d.numero, d.valor,
           d.depreciacion_acumulada, d.valor_libros, d.departamento_id, d.ubicacion_id, d.sucursal
    FROM activos.depreciaciones d
         JOIN activos.depreciacion_batch b ON b.id = d.batch_id
         JOIN activos.inventario i ON i.id = d.activo_id;

CREATE FUNCTION activos.sp_get_depreciacion_generada_batch(p_batch integer)
RETURNS SETOF activos.vw_depreciacion_generada LANGUAGE sql STABLE AS $$
    SELECT * FROM activos.vw_depreciacion_generada WHERE batch_id = p_batch ORDER BY codigo, numero
$$;

CREATE FUNCTION activos.sp_get_depreciacion_generada_fecha(p_mes integer, p_anio integer)
RETURNS SETOF activos.vw_depreciacion_generada LANGUAGE sql STABLE AS $$
    SELECT * FROM activos.vw_depreciacion_generada
    WHERE extract(month FROM fecha) = p_mes AND extract(year FROM fecha) = p_anio
    ORDER BY batch_id, codigo, numero
$$;

-- The accounting entry of an egress: debits the egress type's cuenta_debe with the asset's accumulated
-- depreciation and cuenta_debe1 with its book value, credits cuenta_haber with its acquisition value.
-- Stores the partida number in the egress and returns it.
CREATE FUNCTION activos.sp_generar_contabilidad_egreso(p_egreso integer)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
    v_egreso activos.egresos%ROWTYPE;
    v_activo activos.inventario%ROWTYPE;
    v_tipo activos.tipos_egresos%ROWTYPE;
    v_partida integer;
BEGIN
    SELECT * INTO v_egreso FROM activos.egresos WHERE id = p_egreso;
    SELECT * INTO v_activo FROM activos.inventario WHERE id = v_egreso.activo_id;
    SELECT * INTO v_tipo FROM activos.tipos_egresos WHERE id = v_egreso.tipo_egreso_id;
    INSERT INTO contabilidad.partida (concepto, tipo_partida, fecha, sucursal)
    VALUES (format('Egreso %s del activo %s', v_egreso.codigo, v_activo.codigo), 'Egreso', v_egreso.fecha, v_activo.sucursal)
    RETURNING numeropartida INTO v_partida;
    PERFORM activos.sp_partida_linea(v_partida, v_tipo.cuenta_debe, v_activo.sucursal, v_activo.departamento_id, v_activo.moneda_id,
                                     v_activo.depreciacion_acum_anios + v_activo.depreciacion_acum_meses, 0);
    PERFORM activos.sp_partida_linea(v_partida, v_tipo.cuenta_debe1, v_activo.sucursal, v_activo.departamento_id, v_activo.moneda_id,
                                     v_activo.valor_libros, 0);
    PERFORM activos.sp_partida_linea(v_partida, v_tipo.cuenta_haber, v_activo.sucursal, v_activo.departamento_id, v_activo.moneda_id,
                                     0, v_activo.valor_adquisicion);
    UPDATE activos.egresos SET partida_egreso = v_partida WHERE id = p_egreso;
    RETURN v_partida;
END
$$;
